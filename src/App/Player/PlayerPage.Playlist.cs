namespace App.Player
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using Microsoft.Win32;

    using libmpv.Extensions;

    using belreren.M3U.Models;
    using belreren.M3U.Xtream.Entities;

    public sealed partial class PlayerPage
    {
        /// <summary>
        /// The loading pages this page has shown and not yet closed, the newest last.
        /// </summary>
        private readonly List<ArcsHost> overlays = new List<ArcsHost>();

        /// <summary>
        /// The closed loading page that is still fading out; null when none is.
        /// </summary>
        private ArcsHost closingOverlay;

        /// <summary>
        /// The logos of a list that was just loaded are fetched when logos are shown and the load's
        /// connect token is still live.
        /// </summary>
        private bool IsConnectPending() => IsLogoEnabled() && connectCancellation != null && !connectCancellation.IsCancellationRequested;

        /// <summary>
        /// The address of an Xtream account's details; empty for any other source, so the cached
        /// details are shown instead.
        /// </summary>
        private string GetAccountUrl() => playlistType == 'X' ? ConnectApi.GetAccountUrl(GetServerUrl(), GetUserName(), GetPassword()) : StringExtensions.Empty;

        private async Task ProcessEntryAsync(M3UEntry entry, CancellationToken cancellationToken)
        {
            entry.Logo = await LogoLoader.LoadAsync(entry.LogoUrl, cancellationToken);
        }

        /// <summary>
        /// Shows a loading page over the player.
        /// </summary>
        private void ShowOverlay(ArcsHost overlay)
        {
            // The page is listed before it is shown, so a CloseOverlay that runs as soon as the
            // flow ends still finds it.
            overlays.Add(overlay);
            MainWindow2.NavigateToPage(overlay);
        }

        /// <summary>
        /// Closes the loading page on top once it has stopped; a stopped page under a running one
        /// waits for it. A flow that was cancelled closes its page at the cancel and again when it
        /// ends; the second call finds nothing to close, so the player page itself is never closed.
        /// </summary>
        private void CloseOverlay()
        {
            // Only one page fades out at a time, and only a top page whose arcs have stopped is
            // closed; a stopped page under a running one stays until the running one stops and
            // this is called again. With no pages left it does nothing, so a second call from a
            // cancelled flow never pops the player page.
            if (closingOverlay == null && overlays.Count > 0 && !overlays[overlays.Count - 1].IsArcsActive)
            {
                ArcsHost overlay = overlays[overlays.Count - 1];
                // The page leaves the list before it is popped, so a call made while it fades
                // cannot pick it again.
                overlays.RemoveAt(overlays.Count - 1);
                // The window keeps a closing page until it has faded out, so the next stopped page
                // is closed only after this one has gone.
                closingOverlay = overlay;
                // Each closed page gets its own handler. When it has unloaded, the next stopped
                // page below, if any, is closed in turn.
                overlay.Unloaded += (sender, e) =>
                {
                    closingOverlay = null;
                    CloseOverlay();
                };
                MainWindow2.PopPage();
            }
        }

        /// <summary>
        /// Fills the category box and the series list from a load's categories: Xtream categories
        /// here, then the series (Xtream) or the portal's categories through SeriesLoadContext.
        /// </summary>
        private void ApplyCategories(IList categories)
        {
            // Both lists are cleared first, so loading again replaces the items instead of adding
            // to them.
            categoryComboBox.Items.Clear();
            seriesList.Items.Clear();
            if (playlistType == 'X')
            {
                // Only Xtream loads put their categories into the box here. Every type passes its
                // list to SeriesLoadContext below.
                categories.ForEachEnumerable<XtreamCategory>(AddXtreamCategory);
            }
            SeriesLoadContext context = new SeriesLoadContext();
            context.Items = categories;
            context.Page = this;
            context.LoadItems();
        }

        private void AddXtreamCategory(XtreamCategory category)
        {
            XtreamCategoryItemBuilder builder = new XtreamCategoryItemBuilder();
            builder.category = category;
            builder.page = this;
            builder.AddCategoryItem();
        }

        private void AddSeriesItem(XtreamSeries series)
        {
            SeriesItemBuilder builder = new SeriesItemBuilder();
            builder.series = series;
            builder.page = this;
            builder.AddSeriesItem();
        }

        private void AddMagCategory(MagCategory category)
        {
            MagCategoryItemBuilder builder = new MagCategoryItemBuilder();
            builder.category = category;
            builder.owner = this;
            builder.BuildItem();
        }

        /// <summary>
        /// Selects in the category box the category whose entries the category list shows, so a
        /// box filled again still names it; nothing is selected while that list is empty.
        /// </summary>
        private void RefreshSelection()
        {
            // The category is taken from the first entry's Group, so all entries in the list are
            // taken to share one group.
            string categoryId = allEntries.Count > 0 ? allEntries[0].Group : null;
            // A null id matches no item, so FirstOrDefault gives null and the box is left with no
            // selection.
            categoryComboBox.SelectedItem = categoryComboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(item => categoryId != null && (string)item.Tag == categoryId);
        }

        /// <summary>
        /// Names the source in the account panel; a source without a name leaves the panel as it is.
        /// </summary>
        private void ShowSourceName(string name)
        {
            // Any() on a string is true only when it has at least one character, so an empty name
            // changes nothing.
            if (name.Any())
            {
                sourceNameText.Text = name;
                accountPanel.Visibility = Visibility.Visible;
            }
        }

        private void FocusElement(FrameworkElement element)
        {
            element.Focus();
        }

        /// <summary>
        /// Opens the account the page was made for. An Xtream or portal account loads all its
        /// channels with its categories, and a portal also shows its name; a playlist account
        /// imports its address or file. An empty player waits for files and addresses.
        /// </summary>
        private void OnAccountLoaded(object sender, RoutedEventArgs e)
        {
            if (GetAccount() == null)
            {
                return;
            }
            // Neither Xtream nor portal: the server address is imported as a playlist. Index 0
            // marks a web address and 1 a local file, matching the menu Tags that SelectTrackAsync
            // reads.
            if (playlistType != 'X' && GetPortalUrl().IsNullOrEmpty())
            {
                ImportTracks(CreateRequest(GetServerUrl().IsHttp() ? 0 : 1, GetServerUrl()));
                return;
            }
            LoadPlaylistStateMachine loadMachine = new LoadPlaylistStateMachine();
            loadMachine.Builder = AsyncVoidMethodBuilder.Create();
            loadMachine.PlaylistName = StringResolver.Lookup(-465980557);
            loadMachine.PlaylistUrl = GetServerUrl();
            loadMachine.Page = this;
            loadMachine.State = -1;
            AsyncVoidMethodBuilder loadBuilder = loadMachine.Builder;
            loadBuilder.Start(ref loadMachine);
            // The loading display starts only for a portal, after the channel load has already
            // started.
            if (GetPortalUrl().Any())
            {
                ShowLoadingStateMachine showMachine = new ShowLoadingStateMachine();
                showMachine.Builder = AsyncVoidMethodBuilder.Create();
                showMachine.Sender = sender;
                showMachine.EventArgs = e;
                showMachine.Page = this;
                showMachine.State = -1;
                AsyncVoidMethodBuilder showBuilder = showMachine.Builder;
                showBuilder.Start(ref showMachine);
            }
        }

        /// <summary>
        /// Loads the entries of the chosen category into the category list: the item's Tag is the
        /// category id and its Content the title.
        /// </summary>
        private void OnCategoryItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The item's Tag and Content must both be strings, or these casts throw.
            ComboBoxItem item = (ComboBoxItem)sender;
            LoadCategoryAsync((string)item.Tag, (string)item.Content);
        }

        [DebuggerStepThrough]
        [AsyncStateMachine(typeof(SubtitleLoadStateMachine))]
        private Task LoadCategoryAsync(string categoryId, string title)
        {
            SubtitleLoadStateMachine stateMachine = new SubtitleLoadStateMachine();
            stateMachine.owner = this;
            stateMachine.sourcePath = categoryId;
            stateMachine.sourceUrl = title;
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.state = -1;
            AsyncTaskMethodBuilder methodBuilder = stateMachine.builder;
            methodBuilder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        /// <summary>
        /// Loads the episodes of the chosen series (its id is the item's Tag) behind a loading page
        /// whose Cancel stops the load.
        /// </summary>
        private void OnSeriesItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            StopHandler handler = new StopHandler();
            handler.page = this;
            // The series item's Tag must be a string id, or the cast throws.
            handler.streamId = (string)((ComboBoxItem)sender).Tag;
            // The earlier episode load and its logo fetch are cancelled before their sources are
            // replaced; otherwise they would keep running on tokens nobody can cancel any more.
            if (loadCancellation != null && !loadCancellation.IsCancellationRequested)
            {
                loadCancellation.Cancel();
            }
            if (connectCancellation != null && !connectCancellation.IsCancellationRequested)
            {
                connectCancellation.Cancel();
            }
            loadCancellation = new CancellationTokenSource();
            connectCancellation = new CancellationTokenSource();
            handler.arcsHost = new ArcsHost();
            handler.arcsHost.CancelClick += handler.OnStopClicked;
            ShowOverlay(handler.arcsHost);
            // The list is emptied on this thread before the background load starts, so the new
            // episodes never mix with the old ones.
            playlistItems.Clear();
            // The token only keeps the work from starting if it is already cancelled by then;
            // after that, the handler has to watch it.
            Task.Run(new Func<Task>(handler.StopAsync), loadCancellation.Token);
        }

        /// <summary>
        /// Dropped files go to LoadMedia one by one, numbered from 0 in their drop order.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            // The hint is hidden at the drop itself; a drop that adds nothing leaves it hidden.
            emptyHint.Visibility = Visibility.Collapsed;
            if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            {
                paths.ForEachEnumerable<string>(LoadMedia, 0);
            }
            e.Handled = true;
        }

        /// <summary>
        /// While files are dragged over the page the drop hint shows.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            emptyHint.Visibility = Visibility.Visible;
            // Entering also sets the allowed effect, so the first position already shows whether a
            // drop is accepted.
            OnDragOver(sender, e);
        }

        /// <summary>
        /// Only files can be dropped; they are copied, never moved.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The drop hint goes back to showing only while the list is empty.
        /// </summary>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            PrepareLayout();
            e.Handled = true;
        }

        /// <summary>
        /// Imports a playlist file or address into the list.
        /// </summary>
        private async void OnOpenPlaylistClick(object sender, RoutedEventArgs e)
        {
            SubtitleContext context = await SelectTrackAsync(sender);
            if (context != null)
            {
                ImportTracks(context);
            }
        }

        /// <summary>
        /// Adds one stream, a media file or address, at the end of the list.
        /// </summary>
        private async void OnOpenStreamClick(object sender, RoutedEventArgs e)
        {
            SubtitleContext context = await SelectTrackAsync(sender);
            if (context != null)
            {
                context.AddEntry();
            }
        }

        /// <summary>
        /// Loads a subtitle file, or downloads one from an address, onto the playing media.
        /// </summary>
        private async void OnLoadSubtitleClick(object sender, RoutedEventArgs e)
        {
            SubtitleContext context = await SelectTrackAsync(sender);
            if (context != null)
            {
                SubtitleLoader loader = new SubtitleLoader();
                loader.context = context;
                loader.arcsHost = new ArcsHost();
                context.CancelPage = loader.arcsHost;
                loader.arcsHost.CancelClick += context.OnCancelClick;
                ShowOverlay(loader.arcsHost);
                Task.Run(new Action(loader.LoadSubtitle));
            }
        }

        /// <summary>
        /// Asks what to open: the menu item's Tag 1 picks a local file, any other Tag takes an
        /// address typed by the user. Null when nothing was chosen.
        /// </summary>
        private async Task<SubtitleContext> SelectTrackAsync(object sender)
        {
            // A Tag given as the string "1" or as the number 1 both pick a file. Convert.ToInt32
            // turns a null Tag into 0, so an item with no Tag asks for an address.
            int index = Convert.ToInt32(((FrameworkElement)sender).Tag);
            string label;
            if (index == 1)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                // ShowDialog returns a nullable bool, so a cancelled dialog and a null result both
                // count as nothing chosen.
                label = dialog.ShowDialog(Window.GetWindow(this)) == true ? dialog.FileName : null;
            }
            else
            {
                label = await EntryLoader.PromptAsync(this, "Address", false);
            }
            // Text that is only whitespace counts as nothing chosen, the same as a cancel. The
            // request gets the trimmed text.
            return label.SafeTrim().Any() ? CreateRequest(index, label.SafeTrim()) : null;
        }

        /// <summary>
        /// The request for one file or address; its entry is named after the file and has no known
        /// length.
        /// </summary>
        private SubtitleContext CreateRequest(int index, string label)
        {
            TrackSelection selection = new TrackSelection();
            selection.Index = index;
            selection.Label = label;
            selection.Page = this;
            PendingRequestContext request = new PendingRequestContext();
            request.Selection = selection;
            request.name = label.SafeFileName();
            SubtitleContext context = new SubtitleContext();
            context.Owner = request;
            context.EntryName = request.name;
            // -1 marks the length as unknown until the media reports one.
            context.EntryDuration = -1.0;
            return context;
        }

        /// <summary>
        /// Loads the request's playlist into the list in the background, behind a loading page
        /// whose Cancel stops the load.
        /// </summary>
        private void ImportTracks(SubtitleContext context)
        {
            loadCancellation = new CancellationTokenSource();
            context.CancelPage = new ArcsHost();
            context.CancelPage.CancelClick += context.OnCancelClick;
            ShowOverlay(context.CancelPage);
            // As with the episode load, the token only stops the import from starting if it was
            // cancelled before the import runs.
            Task.Run(new Func<Task>(context.RunImportAsync), loadCancellation.Token);
        }

        private sealed partial class SubtitleLoadStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder builder;

            public PlayerPage owner;

            /// <summary>
            /// The category id.
            /// </summary>
            public string sourcePath;

            /// <summary>
            /// The category title.
            /// </summary>
            public string sourceUrl;

            private ConnectionScope loadContext;

            private string pinnedPath;

            private StatusCode loadOutcomeValue;

            private StatusCode loadOutcome;

            private TaskAwaiter<StatusCode> fetchAwaiter;

            private TaskAwaiter showAwaiter;
        }

        private sealed class ApplyEntriesClosure
        {
            public SubtitleContext context;

            public IList items;

            internal void ApplyEntries()
            {
                // The page's load token is read when this runs, so it is whichever load token the
                // page holds at that moment. The items must be a List<M3UEntry>, or the cast
                // throws.
                context.Owner.Selection.Page.playlistEntries.ReplaceAll((List<M3UEntry>)items, context.Owner.Selection.Page.loadCancellation.Token);
            }
        }

        private sealed class ImageShowContext
        {
            public PlaylistLoadContext loadContext;

            public string fileName;

            public double logoSize;

            /// <summary>
            /// Shows the dropped picture in the logo place at the logo size of the settings and
            /// names it in a notification.
            /// </summary>
            internal void Show()
            {
                PlayerPage page = loadContext.matcher.page;
                // The Uri constructor throws unless the key is an absolute path or address.
                page.logoImage.Source = new BitmapImage(new Uri(loadContext.matcher.key));
                // Width and height are both the logo size, so the picture is shown in a square.
                page.logoImage.Width = logoSize;
                page.logoImage.Height = logoSize;
                page.logoImage.Visibility = Visibility.Visible;
                page.NotificationMessage = fileName;
            }
        }
    }
}
