namespace App.Player
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The prompts the player page asks before it loads entries: the PIN that guards locked
    /// lists, and an address to open.
    /// </summary>
    public static class EntryLoader
    {
        /// <summary>
        /// Asks for the PIN over the page. Success when the typed PIN equals pin; Failure when it
        /// differs or the prompt is cancelled or closed.
        /// </summary>
        public static async Task<StatusCode> CheckPinAsync(string pin, PlayerPage page)
        {
            string typed = await PromptAsync(page, "PIN", true);
            // A cancelled or closed prompt gives null, which is checked first. The comparison is
            // ordinal, so "1234" and " 1234" differ.
            return typed != null && typed == pin ? StatusCode.Success : StatusCode.Failure;
        }

        /// <summary>
        /// Shows a modal prompt with one input over the page's window; hidden masks the typing.
        /// The task ends with the typed text on OK, or null on Cancel or when the prompt is closed.
        /// The prompt opens after the caller has returned, so the caller never blocks on it.
        /// </summary>
        public static Task<string> PromptAsync(PlayerPage page, string title, bool hidden)
        {
            TaskCompletionSource<string> completion = new TaskCompletionSource<string>();
            // Both boxes are built, but only the one chosen by hidden is shown. The OK handler
            // reads from that same box.
            PasswordBox pinBox = new PasswordBox();
            TextBox textBox = new TextBox();
            Control input = hidden ? (Control)pinBox : textBox;
            input.Width = 280.0;
            input.Margin = new Thickness(0.0, 0.0, 0.0, 8.0);
            Button okButton = new Button { Content = "OK", IsDefault = true, MinWidth = 70.0, Margin = new Thickness(0.0, 0.0, 6.0, 0.0) };
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, MinWidth = 70.0 };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);
            StackPanel content = new StackPanel { Margin = new Thickness(12.0) };
            content.Children.Add(input);
            content.Children.Add(buttons);
            // The owner keeps the prompt above the page's window and centres it there. When the
            // page is in no window, GetWindow gives null and the prompt has no owner.
            Window prompt = new Window
            {
                Title = title,
                Content = content,
                Owner = Window.GetWindow(page),
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            prompt.SetResourceReference(Control.BackgroundProperty, "WindowBackgroundBrush");
            prompt.SetResourceReference(Control.ForegroundProperty, "ForegroundBrush");
            okButton.Click += (sender, e) =>
            {
                // This is TrySetResult because Closed also sets a result. Whichever comes first
                // wins.
                completion.TrySetResult(hidden ? pinBox.Password : textBox.Text);
                prompt.Close();
            };
            // Cancel, Esc and the close box all end here; after OK the result is already set.
            prompt.Closed += (sender, e) => completion.TrySetResult(null);
            // Focus is given once the window is loaded, so typing starts in the input.
            prompt.Loaded += (sender, e) => input.Focus();
            // ShowDialog runs its own message loop until the prompt closes. Posting it keeps that
            // loop out of this call.
            UiDispatcher.Post(() => prompt.ShowDialog());
            return completion.Task;
        }
    }
}
