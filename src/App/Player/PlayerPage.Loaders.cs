#pragma warning disable CS1591

namespace App.Player
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;

    using libmpv.Extensions;

    using belreren.M3U.Models;
    using belreren.M3U.Xtream.Entities;

    public sealed partial class PlayerPage : Page, INotifyPropertyChanged, IComponentConnector
    {
        private sealed partial class SubtitleLoadStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// Runs when the load starts and again each time an awaited step ends. State -1 starts
            /// from the top, 0 resumes after the PIN prompt, 1 resumes after the connection run,
            /// and -2 marks the end.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                // The field is read once into a local; the field is written again before every
                // suspension so that the next call takes the right branch.
                int currentState = state;
                try
                {
                    TaskAwaiter runAwaiter = default(TaskAwaiter);
                    bool running = currentState == 1;
                    if (running)
                    {
                        // The saved awaiter is taken back and the field is cleared, so the field
                        // no longer refers to the finished task; state returns to -1 while this
                        // step runs.
                        runAwaiter = showAwaiter;
                        showAwaiter = default(TaskAwaiter);
                        state = (currentState = -1);
                    }
                    else
                    {
                        TaskAwaiter<StatusCode> pinAwaiter = default(TaskAwaiter<StatusCode>);
                        bool pinChecked = currentState == 0;
                        if (pinChecked)
                        {
                            pinAwaiter = fetchAwaiter;
                            fetchAwaiter = default(TaskAwaiter<StatusCode>);
                            state = (currentState = -1);
                        }
                        else
                        {
                            // Each call gets a fresh scope, which carries this load's page, source
                            // name and overlay into the cancel handler and into RunAsync.
                            loadContext = new ConnectionScope();
                            loadContext.owner = owner;
                            loadContext.sourceName = sourcePath;
                            // An earlier connect that is still live is cancelled and dropped
                            // before the PIN is asked. A new connect source is made only once the
                            // load is allowed, at 587, so a declined PIN leaves the page with no
                            // connect source.
                            if (owner.connectCancellation != null && !owner.connectCancellation.IsCancellationRequested)
                            {
                                owner.connectCancellation.Cancel();
                                owner.connectCancellation = null;
                            }
                            // An empty source name is replaced by the default key, which the PIN
                            // check below compares against. So whenever a PIN is set, an unnamed
                            // source counts as guarded.
                            if (loadContext.sourceName.IsNullOrEmpty())
                            {
                                loadContext.sourceName = StringResolver.Lookup(-465980557);
                            }
                            // The PIN kept in the settings; when it is empty the condition below
                            // fails and no prompt is shown.
                            pinnedPath = MainWindow2.AppSettings.Instance.Pin;
                            // The prompt is shown when a PIN is set and either the source is the
                            // default key or its URL holds any of the three listed parts, ignoring
                            // case. For example, a set PIN with an empty sourcePath gives the
                            // default key, and the prompt is shown.
                            if (pinnedPath.Any() && (loadContext.sourceName == StringResolver.Lookup(-465980557) || sourceUrl.IndexOfAnyArray(new string[3]
                                {
                                    StringResolver.Lookup(-465980665),
                                    StringResolver.Lookup(-465980643),
                                    StringResolver.Lookup(-465985950)
                                }, StringComparison.OrdinalIgnoreCase) != -1))
                            {
                                // CheckPinAsync posts the prompt to open later, so its task is
                                // normally still pending here. In that case the method suspends in
                                // state 0.
                                pinAwaiter = EntryLoader.CheckPinAsync(pinnedPath, owner).GetAwaiter();
                                if (!pinAwaiter.IsCompleted)
                                {
                                    state = (currentState = 0);
                                    fetchAwaiter = pinAwaiter;
                                    SubtitleLoadStateMachine stateMachine = this;
                                    // AwaitUnsafeOnCompleted arranges for MoveNext to run again
                                    // when the prompt's task ends, and the return leaves the
                                    // load's task unfinished.
                                    builder.AwaitUnsafeOnCompleted(ref pinAwaiter, ref stateMachine);
                                    return;
                                }
                                pinChecked = true;
                            }
                        }
                        // Stays true when no PIN was asked, so an unguarded source goes straight
                        // to the load.
                        bool allowed = true;
                        if (pinChecked)
                        {
                            // A wrong PIN, Cancel or a closed prompt gives Failure. Then the
                            // category box text is cleared and nothing is loaded, yet the returned
                            // task still completes without error at 617.
                            loadOutcomeValue = pinAwaiter.GetResult();
                            loadOutcome = loadOutcomeValue;
                            if (loadOutcome != StatusCode.Success)
                            {
                                owner.categoryComboBox.Text = StringExtensions.Empty;
                                allowed = false;
                            }
                        }
                        if (allowed)
                        {
                            // A non-empty title is named in a notification; the load goes ahead either way.
                            if (!sourceUrl.IsNullOrEmpty())
                            {
                                owner.NotificationMessage = StringResolver.Lookup(-465974245) + sourceUrl;
                            }
                            // The earlier load is cancelled and replaced. The new loadCancellation
                            // and connectCancellation are the sources that the overlay's cancel
                            // button and the Task.Run below act on.
                            if (owner.loadCancellation != null && !owner.loadCancellation.IsCancellationRequested)
                            {
                                owner.loadCancellation.Cancel();
                                owner.loadCancellation = null;
                            }
                            owner.loadCancellation = new CancellationTokenSource();
                            owner.connectCancellation = new CancellationTokenSource();
                            // The overlay's cancel click goes to this scope's OnCancelClicked,
                            // which cancels both new sources and queues the overlay's close.
                            loadContext.cancelPage = new ArcsHost();
                            loadContext.cancelPage.CancelClick += loadContext.OnCancelClicked;
                            owner.ShowOverlay(loadContext.cancelPage);
                            // The details panel is hidden and the category items are emptied
                            // before the run fills them again.
                            owner.detailsPanel.Visibility = Visibility.Collapsed;
                            owner.categoryItems.Clear();
                            // RunAsync runs on a thread-pool thread. The token passed to Task.Run
                            // only keeps the run from starting when it is already cancelled; in
                            // that case the await below throws a TaskCanceledException.
                            runAwaiter = Task.Run(new Func<Task>(loadContext.RunAsync), owner.loadCancellation.Token).GetAwaiter();
                            if (!runAwaiter.IsCompleted)
                            {
                                state = (currentState = 1);
                                showAwaiter = runAwaiter;
                                SubtitleLoadStateMachine stateMachine = this;
                                builder.AwaitUnsafeOnCompleted(ref runAwaiter, ref stateMachine);
                                return;
                            }
                            running = true;
                        }
                    }
                    if (running)
                    {
                        // GetResult rethrows any exception from RunAsync, and the catch turns it
                        // into a faulted task for the caller.
                        runAwaiter.GetResult();
                    }
                }
                catch (Exception exception)
                {
                    // -2 marks the end. SetException faults the task returned to whoever started
                    // the load.
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Static delegates shared by every PlayerPage, each taking an entry and a token, plus one
        /// shared Instance. The three nested classes below are the bodies of the logo loads.
        /// </summary>
        [Serializable]
        private sealed class LogoLoaders
        {
            public static Func<M3UEntry, CancellationToken, Task> firstLogoLoader;

            public static Func<M3UEntry, CancellationToken, Task> secondLogoLoader;

            public static Func<M3UEntry, CancellationToken, Task> thirdLogoLoader;

            public static Func<object, bool> itemFilter;

            public static Action reloadAction;

            public static readonly LogoLoaders Instance = new LogoLoaders();

            /// <summary>
            /// Loads the entry's LogoUrl through LogoLoader.LoadAsync and stores the image in
            /// entry.Logo; state 0 means it is waiting for the image.
            /// </summary>
            internal sealed class EntryLogoLoader : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder builder;

                public M3UEntry entry;

                public CancellationToken cancellationToken;

                public LogoLoaders owner;

                private BitmapImage logo;

                /// <summary>
                /// The image passes through loadedLogo, which is cleared at once, so only logo
                /// keeps it after the step.
                /// </summary>
                private BitmapImage loadedLogo;

                private TaskAwaiter<BitmapImage> logoAwaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    int currentState = state;
                    try
                    {
                        TaskAwaiter<BitmapImage> awaiter;
                        if (currentState != 0)
                        {
                            // When LoadAsync fails or the token is cancelled, GetResult at 683
                            // throws. entry.Logo then stays as it was and the task faults.
                            awaiter = LogoLoader.LoadAsync(entry.LogoUrl, cancellationToken).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = (currentState = 0);
                                logoAwaiter = awaiter;
                                EntryLogoLoader stateMachine = this;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = logoAwaiter;
                            logoAwaiter = default(TaskAwaiter<BitmapImage>);
                            state = (currentState = -1);
                        }
                        loadedLogo = awaiter.GetResult();
                        logo = loadedLogo;
                        loadedLogo = null;
                        entry.Logo = logo;
                    }
                    catch (Exception exception)
                    {
                        state = -2;
                        builder.SetException(exception);
                        return;
                    }
                    state = -2;
                    builder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                }
            }

            /// <summary>
            /// Takes the same steps as EntryLogoLoader: load entry.LogoUrl and set entry.Logo,
            /// faulting without setting it when the load throws.
            /// </summary>
            internal sealed class EntryLogoLoaderB : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder builder;

                public M3UEntry entry;

                public CancellationToken cancellationToken;

                public LogoLoaders owner;

                private BitmapImage logo;

                private BitmapImage loadedLogo;

                private TaskAwaiter<BitmapImage> logoAwaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    int currentState = state;
                    try
                    {
                        TaskAwaiter<BitmapImage> awaiter;
                        if (currentState != 0)
                        {
                            awaiter = LogoLoader.LoadAsync(entry.LogoUrl, cancellationToken).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = (currentState = 0);
                                logoAwaiter = awaiter;
                                EntryLogoLoaderB stateMachine = this;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = logoAwaiter;
                            logoAwaiter = default(TaskAwaiter<BitmapImage>);
                            state = (currentState = -1);
                        }
                        loadedLogo = awaiter.GetResult();
                        logo = loadedLogo;
                        loadedLogo = null;
                        entry.Logo = logo;
                    }
                    catch (Exception exception)
                    {
                        state = -2;
                        builder.SetException(exception);
                        return;
                    }
                    state = -2;
                    builder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                }
            }

            /// <summary>
            /// Takes the same steps as EntryLogoLoader and EntryLogoLoaderB.
            /// </summary>
            internal sealed class EntryLogoLoaderC : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder builder;

                public M3UEntry entry;

                public CancellationToken cancellationToken;

                public LogoLoaders owner;

                private BitmapImage logo;

                private BitmapImage loadedLogo;

                private TaskAwaiter<BitmapImage> logoAwaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    int currentState = state;
                    try
                    {
                        TaskAwaiter<BitmapImage> awaiter;
                        if (currentState != 0)
                        {
                            awaiter = LogoLoader.LoadAsync(entry.LogoUrl, cancellationToken).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = (currentState = 0);
                                logoAwaiter = awaiter;
                                EntryLogoLoaderC stateMachine = this;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = logoAwaiter;
                            logoAwaiter = default(TaskAwaiter<BitmapImage>);
                            state = (currentState = -1);
                        }
                        loadedLogo = awaiter.GetResult();
                        logo = loadedLogo;
                        loadedLogo = null;
                        entry.Logo = logo;
                    }
                    catch (Exception exception)
                    {
                        state = -2;
                        builder.SetException(exception);
                        return;
                    }
                    state = -2;
                    builder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                }
            }
        }

        /// <summary>
        /// Adds one combo box item for one category to the page's category box: the title is shown
        /// and the id is kept in Tag.
        /// </summary>
        private sealed class MagCategoryItemBuilder
        {
            public MagCategory category;

            public PlayerPage owner;

            internal void BuildItem()
            {
                ComboBoxItem item = new ComboBoxItem
                {
                    Content = category.title,
                    Tag = category.id,
                    Focusable = true
                };
                // PreviewMouseDown tunnels down from the window, so the page's handler sees the
                // press before the item itself handles it.
                item.PreviewMouseDown += owner.OnCategoryItemMouseDown;
                owner.categoryComboBox.Items.Add(item);
            }
        }

        /// <summary>
        /// OnElementShown has the shape of an EventArgs handler, so it can be attached to a shown
        /// or loaded event; it hands the element to the page's FocusElement.
        /// </summary>
        private sealed class ElementNavigator
        {
            public FrameworkElement element;

            public PlayerPage owner;

            internal void OnElementShown(object sender, EventArgs e)
            {
                owner.FocusElement(element);
            }
        }

        /// <summary>
        /// result holds the data already loaded, and refreshContext supplies the page, the category
        /// key and the loading page. RefreshAsync shows result when it has entries. Otherwise, for
        /// sources other than 'X', it fetches a category first, and in every case that does not
        /// throw it closes the overlay afterwards.
        /// </summary>
        private sealed class PlaylistRefresher
        {
            public CategoryData result;

            public StreamLoadContext refreshContext;

            [DebuggerStepThrough]
            [AsyncStateMachine(typeof(RefreshStateMachine))]
            internal Task RefreshAsync()
            {
                // The machine starts at -1. Start runs MoveNext on the calling thread up to the
                // first await that has not finished, and then the builder's task is returned.
                RefreshStateMachine stateMachine = new RefreshStateMachine();
                stateMachine.owner = this;
                stateMachine.builder = AsyncTaskMethodBuilder.Create();
                stateMachine.state = -1;
                AsyncTaskMethodBuilder methodBuilder = stateMachine.builder;
                methodBuilder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            internal sealed class RefreshStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder builder;

                public PlaylistRefresher owner;

                /// <summary>
                /// allResult and allTarget serve the fetch with a null category (fetch 0);
                /// categoryResult and categoryTarget serve the fetch by key (fetch 1).
                /// </summary>
                private CategoryData allResult;

                private CategoryData categoryResult;

                private PlaylistRefresher allTarget;

                private TaskAwaiter<CategoryData> resultAwaiter;

                private PlaylistRefresher categoryTarget;

                void IAsyncStateMachine.MoveNext()
                {
                    int currentState = state;
                    try
                    {
                        TaskAwaiter<CategoryData> awaiter = default(TaskAwaiter<CategoryData>);
                        // -1 means no request was made, 0 means the null-category request and 1
                        // means the request by key. The same numbers serve as the states to resume
                        // in.
                        int fetch = -1;
                        // On resume, fetch is restored from the state, so the right pair of fields
                        // receives the result.
                        if (currentState == 0 || currentState == 1)
                        {
                            awaiter = resultAwaiter;
                            resultAwaiter = default(TaskAwaiter<CategoryData>);
                            fetch = currentState;
                            state = (currentState = -1);
                        }
                        else if (owner.result.GetEntries() != null && owner.result.GetEntries().Count > 0)
                        {
                            // A load that returned entries brings its categories along.
                            owner.refreshContext.page.ApplyCategories(owner.result.GetCategories());
                            // The playlist header is visible only when IsLogoEnabled returns true.
                            owner.refreshContext.page.playlistHeader.Visibility = ((!owner.refreshContext.page.IsLogoEnabled()) ? Visibility.Collapsed : Visibility.Visible);
                            // ReplaceAll gets the current loadCancellation token, so a later
                            // cancel can stop the replacing.
                            owner.refreshContext.page.playlistEntries.ReplaceAll(owner.result.GetEntries(), owner.refreshContext.page.loadCancellation.Token);
                        }
                        else
                        {
                            // With no entries to show, the earlier load is cancelled and a new
                            // source is made, so both the fetch and the later ReplaceAll use a
                            // fresh token.
                            if (owner.refreshContext.page.loadCancellation != null && !owner.refreshContext.page.loadCancellation.IsCancellationRequested)
                            {
                                owner.refreshContext.page.loadCancellation.Cancel();
                                owner.refreshContext.page.loadCancellation = null;
                            }
                            owner.refreshContext.page.loadCancellation = new CancellationTokenSource();
                            // A category is fetched only when sourceType is not 'X'. For 'X',
                            // fetch stays -1, nothing is shown, and the method goes straight to
                            // closing the overlay.
                            if (owner.refreshContext.page.sourceType != 'X')
                            {
                                // The default key is sent as a null category (fetch 0); any other
                                // key is sent as itself (fetch 1).
                                if (owner.refreshContext.categoryKey == StringResolver.Lookup(-465980557))
                                {
                                    allTarget = owner;
                                    awaiter = PlayEntryResolver.GetCategoryAsync(null, owner.refreshContext.page.GetPortalUrl(), StringExtensions.Empty, owner.refreshContext.page.loadCancellation.Token).GetAwaiter();
                                    fetch = 0;
                                }
                                else
                                {
                                    categoryTarget = owner;
                                    awaiter = PlayEntryResolver.GetCategoryAsync(owner.refreshContext.categoryKey, owner.refreshContext.page.GetPortalUrl(), StringExtensions.Empty, owner.refreshContext.page.loadCancellation.Token).GetAwaiter();
                                    fetch = 1;
                                }
                                if (!awaiter.IsCompleted)
                                {
                                    state = (currentState = fetch);
                                    resultAwaiter = awaiter;
                                    RefreshStateMachine stateMachine = this;
                                    builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                                    return;
                                }
                            }
                        }
                        // The fetched data replaces owner.result, and the helper fields are
                        // cleared so that they hold nothing after the step.
                        if (fetch == 0)
                        {
                            allResult = awaiter.GetResult();
                            allTarget.result = allResult;
                            allTarget = null;
                            allResult = null;
                        }
                        else if (fetch == 1)
                        {
                            categoryResult = awaiter.GetResult();
                            categoryTarget.result = categoryResult;
                            categoryTarget = null;
                            categoryResult = null;
                        }
                        // A fetched result is shown only when it has entries; an empty fetch
                        // leaves the page's entries as they were.
                        if (fetch != -1 && owner.result.GetEntries() != null && owner.result.GetEntries().Count > 0)
                        {
                            owner.refreshContext.page.ApplyCategories(owner.result.GetCategories());
                            owner.refreshContext.page.playlistHeader.Visibility = ((!owner.refreshContext.page.IsLogoEnabled()) ? Visibility.Collapsed : Visibility.Visible);
                            owner.refreshContext.page.playlistEntries.ReplaceAll(owner.result.GetEntries(), owner.refreshContext.page.loadCancellation.Token);
                        }
                        // Reached whenever no step threw, whether or not entries were shown: the
                        // arcs stop, the overlay closes, and the playlist panel is shown if it is
                        // not visible.
                        owner.refreshContext.loadingPage.IsArcsActive = false;
                        owner.refreshContext.page.CloseOverlay();
                        if (owner.refreshContext.page.playlistPanel.Visibility != Visibility.Visible)
                        {
                            owner.refreshContext.page.ShowPlaylistPanel();
                        }
                    }
                    catch (Exception exception)
                    {
                        state = -2;
                        builder.SetException(exception);
                        return;
                    }
                    state = -2;
                    builder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                }
            }
        }

        /// <summary>
        /// Called once for each key/value pair: the key becomes the item's label, and the value is
        /// compared with selectedValue to decide the check mark. The items go into audioTrackMenu.
        /// </summary>
        private sealed class SubtitleMenuBuilder
        {
            public string selectedValue;

            public PlayerPage owner;

            internal void AddMenuItem(KeyValuePair<string, string> entry)
            {
                // Pairs with an empty key are skipped; Any on a string is true when it has at
                // least one character.
                if (entry.Key.Any())
                {
                    MenuItem menuItem = new MenuItem
                    {
                        Header = entry.Key
                    };
                    if (selectedValue == entry.Value)
                        menuItem.IsChecked = true;
                    menuItem.Click += owner.OnTrackMenuItemClick;
                    owner.audioTrackMenu.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// cancelPage is the overlay being shown, and loadContext supplies the file key and the
        /// page. Only the page's loadCancellation is cancelled here; it is left set, so the running
        /// load sees the request through its token.
        /// </summary>
        private sealed class CancelHandler
        {
            public ArcsHost cancelPage;

            public ValueMatcher loadContext;

            internal void OnCancelClicked(object sender, RoutedEventArgs e)
            {
                if (loadContext.owner.loadCancellation != null && !loadContext.owner.loadCancellation.IsCancellationRequested)
                {
                    loadContext.owner.loadCancellation.Cancel();
                }
                // The overlay's reset is queued on the UI dispatcher instead of running inside the
                // click.
                UiDispatcher.Post(ResetAfterCancel);
            }

            /// <summary>
            /// Takes the same two steps as ResetState; this one follows a cancel click.
            /// </summary>
            internal void ResetAfterCancel()
            {
                cancelPage.IsArcsActive = false;
                loadContext.owner.CloseOverlay();
            }

            [AsyncStateMachine(typeof(LoadItemsStateMachine))]
            [DebuggerStepThrough]
            internal Task StartLoadAsync()
            {
                LoadItemsStateMachine stateMachine = new LoadItemsStateMachine();
                stateMachine.owner = this;
                stateMachine.builder = AsyncTaskMethodBuilder.Create();
                stateMachine.state = -1;
                AsyncTaskMethodBuilder methodBuilder = stateMachine.builder;
                methodBuilder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            /// <summary>
            /// Runs after the file load and any save have finished, at 1135.
            /// </summary>
            internal void ResetState()
            {
                cancelPage.IsArcsActive = false;
                loadContext.owner.CloseOverlay();
            }

            /// <summary>
            /// State 0 waits for the entries to be read from the file, and state 1 waits for them
            /// to be saved on the UI thread.
            /// </summary>
            internal sealed class LoadItemsStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder builder;

                public CancelHandler owner;

                private SaveEntriesContext saveContext;

                private IList entries;

                private SaveEntriesContext target;

                private TaskAwaiter<IList> entriesAwaiter;

                private TaskAwaiter saveAwaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    int currentState = state;
                    try
                    {
                        TaskAwaiter saveTask = default(TaskAwaiter);
                        bool saving = currentState == 1;
                        if (saving)
                        {
                            saveTask = saveAwaiter;
                            saveAwaiter = default(TaskAwaiter);
                            state = (currentState = -1);
                        }
                        else
                        {
                            TaskAwaiter<IList> listAwaiter;
                            if (currentState == 0)
                            {
                                listAwaiter = entriesAwaiter;
                                entriesAwaiter = default(TaskAwaiter<IList>);
                                state = (currentState = -1);
                            }
                            else
                            {
                                // The context gets this handler as Owner now and the entries once
                                // they are read. target points at the same context while the read
                                // is pending.
                                saveContext = new SaveEntriesContext();
                                saveContext.Owner = owner;
                                target = saveContext;
                                // The key comes from loadContext and the token from the page's
                                // loadCancellation, so the overlay's cancel button can stop the
                                // read.
                                listAwaiter = PlaylistLoader.LoadFromFileAsync(owner.loadContext.key, owner.loadContext.owner.loadCancellation.Token).GetAwaiter();
                                if (!listAwaiter.IsCompleted)
                                {
                                    state = (currentState = 0);
                                    entriesAwaiter = listAwaiter;
                                    LoadItemsStateMachine stateMachine = this;
                                    builder.AwaitUnsafeOnCompleted(ref listAwaiter, ref stateMachine);
                                    return;
                                }
                            }
                            entries = listAwaiter.GetResult();
                            target.Entries = entries;
                            target = null;
                            entries = null;
                            // A null or empty list skips the save and goes straight to ResetState.
                            if (saveContext.Entries != null && saveContext.Entries.Count > 0)
                            {
                                // SaveEntries runs on the UI thread and is awaited, so the overlay
                                // stays up until the save is done.
                                saveTask = UiDispatcher.InvokeAsync(saveContext.SaveEntries).GetAwaiter();
                                if (!saveTask.IsCompleted)
                                {
                                    state = (currentState = 1);
                                    saveAwaiter = saveTask;
                                    LoadItemsStateMachine stateMachine = this;
                                    builder.AwaitUnsafeOnCompleted(ref saveTask, ref stateMachine);
                                    return;
                                }
                                saving = true;
                            }
                        }
                        if (saving)
                        {
                            saveTask.GetResult();
                        }
                        // Invoke waits until ResetState has run on the UI thread. If an earlier
                        // step throws, this line is skipped, the overlay stays open and the task
                        // faults.
                        UiDispatcher.Invoke(owner.ResetState);
                    }
                    catch (Exception exception)
                    {
                        state = -2;
                        builder.SetException(exception);
                        return;
                    }
                    state = -2;
                    builder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                }
            }
        }

        /// <summary>
        /// path is the subtitle file to attach. loader leads, through context.Owner.Selection, to
        /// both the page and the label that is named in the notification.
        /// </summary>
        private sealed class SubtitleFile
        {
            public string path;

            public SubtitleLoader loader;

            /// <summary>
            /// Removal runs before adding, so the new file is attached only after whatever was
            /// there has been removed. The notification shows the selection's label, not
            /// path.
            /// </summary>
            internal void Apply()
            {
                loader.context.Owner.Selection.Page.mpvPlayer.RemoveSubtitle();
                loader.context.Owner.Selection.Page.mpvPlayer.AddSubtitle(path);
                loader.context.Owner.Selection.Page.NotificationMessage = StringResolver.Lookup(-465980597) + loader.context.Owner.Selection.Label.SafeFileName();
            }
        }

        /// <summary>
        /// The body of an async void handler for a shown event. When it throws,
        /// AsyncVoidMethodBuilder.SetException raises the exception on the captured synchronization
        /// context, so no caller can catch it.
        /// </summary>
        private sealed class AfterShowStateMachine : IAsyncStateMachine
        {
            public int state;

            public AsyncVoidMethodBuilder builder;

            public object sender;

            public EventArgs eventData;

            public PlayerPage owner;

            private TaskAwaiter dispatchAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int currentState = state;
                try
                {
                    TaskAwaiter awaiter;
                    if (currentState != 0)
                    {
                        // Controls are updated on the current thread before the track menus are
                        // built on the UI dispatcher.
                        owner.UpdateControls();
                        awaiter = UiDispatcher.InvokeAsync(owner.BuildTrackMenus).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = (currentState = 0);
                            dispatchAwaiter = awaiter;
                            AfterShowStateMachine stateMachine = this;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = dispatchAwaiter;
                        dispatchAwaiter = default(TaskAwaiter);
                        state = (currentState = -1);
                    }
                    awaiter.GetResult();
                }
                catch (Exception exception)
                {
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
            }
        }

        /// <summary>
        /// Pairs a list of items with their page; it has no behaviour of its own.
        /// </summary>
        private sealed class ItemHolder
        {
            public IList items;

            public PlayerPage owner;
        }

        /// <summary>
        /// Holds the name that the predicate MatchesName looks for among the category box items.
        /// </summary>
        private sealed class NameMatcher
        {
            public string name;

            internal bool MatchesName(ComboBoxItem item)
            {
                if (item != null)
                {
                    // Content is cast to string, so an item whose Content is some other type
                    // throws InvalidCastException instead of returning false.
                    return ((string)item.Content).EqualsFast(name);
                }
                return false;
            }
        }

        private sealed partial class ConnectionScope
        {
            /// <summary>
            /// The overlay that this scope shows; ResetAfterCancel stops its arcs.
            /// </summary>
            public ArcsHost cancelPage;

            /// <summary>
            /// The source's name, or the default key when it was empty; it is set before the PIN
            /// check.
            /// </summary>
            public string sourceName;

            public PlayerPage owner;

            /// <summary>
            /// Cancels the load and connect sources but leaves them set; the next load replaces
            /// them at 586 and 587.
            /// </summary>
            internal void OnCancelClicked(object sender, RoutedEventArgs e)
            {
                if (owner.loadCancellation != null && !owner.loadCancellation.IsCancellationRequested)
                {
                    owner.loadCancellation.Cancel();
                }
                if (owner.connectCancellation != null && !owner.connectCancellation.IsCancellationRequested)
                {
                    owner.connectCancellation.Cancel();
                }
                // Closing the overlay is queued on the UI dispatcher rather than done inside the
                // click.
                UiDispatcher.Post(ResetAfterCancel);
            }

            internal void ResetAfterCancel()
            {
                cancelPage.IsArcsActive = false;
                owner.CloseOverlay();
            }

            [DebuggerStepThrough]
            [AsyncStateMachine(typeof(ConnectStateMachine))]
            internal Task RunAsync()
            {
                // Starts ConnectStateMachine at -1. The Task.Run at 593 calls this method on a
                // thread-pool thread, so its steps up to the first pending await run there.
                ConnectStateMachine stateMachine = new ConnectStateMachine();
                stateMachine.scope = this;
                stateMachine.builder = AsyncTaskMethodBuilder.Create();
                stateMachine.state = -1;
                AsyncTaskMethodBuilder methodBuilder = stateMachine.builder;
                methodBuilder.Start(ref stateMachine);
                return stateMachine.builder.Task;
            }

            internal sealed partial class ConnectStateMachine : IAsyncStateMachine
            {
                public int state;

                public AsyncTaskMethodBuilder builder;

                public ConnectionScope scope;

                private ConnectRequestContext requestContext;

                /// <summary>
                /// firstResult with firstTarget and secondResult with secondTarget are paired the
                /// same way as the result fields in RefreshStateMachine.
                /// </summary>
                private CategoryData firstResult;

                private CategoryData secondResult;

                private ConnectRequestContext firstTarget;

                private TaskAwaiter<CategoryData> firstAwaiter;

                private ConnectRequestContext secondTarget;

                /// <summary>
                /// Holds an awaited task that has no result value, kept while the machine is
                /// suspended.
                /// </summary>
                private TaskAwaiter pendingAwaiter;
            }
        }
    }
}
