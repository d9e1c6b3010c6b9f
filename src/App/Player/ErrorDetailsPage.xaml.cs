/*
 * Shows an error page: the constructor fills the fault text into the message, loading the page
 * publishes an "Error Information" header, and clicking the details box selects and copies all of
 * its text.
 */
namespace App.Player
{
    using System.CodeDom.Compiler;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;

    public sealed partial class ErrorDetailsPage : Page
    {
        public ErrorDetailsPage(string fault)
        {
            InitializeComponent();
            // The text set in markup acts as the format string, so its {0} item receives the
            // fault.
            this.messageText.Text = string.Format(this.messageText.Text, fault);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SearchResult result = new SearchResult { HeaderText = "Error Information" };

            MainWindow2.ShowSearchResult(result);
        }

        private void txtbxErrorInfo_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            textBox.Select(start: 0, length: textBox.Text.Length);
            Clipboard.SetText(textBox.Text);
        }
    }
}
