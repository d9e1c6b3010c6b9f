/*
 * Handles mouse input, control visibility, media loading and track menus for a video player page.
 * Mouse events on the video surface drag the owner window, toggle full screen and open the context
 * menu, and they also update an activity timestamp. UpdateControlsVisibility compares that
 * timestamp with the current time to fade the bars and side strip out after three seconds without
 * activity, and to fade them back in. Media paths are routed by extension to a cancellable
 * background playlist load behind an overlay, to the player as a subtitle file, or to an image
 * view. Track menus are filled from the player's track list and only ever appended to, so
 * ClearTrackMenus has to run before they are rebuilt. Nested context classes carry the captured
 * state for callbacks that add category items, handle mouse-up, load categories and test whether
 * an EPG item is airing.
 */
using libmpv.Extensions;
using libmpv.Host;
using libmpv.Host.Types;
using libmpv.Player;
using belreren;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;
using belreren.M3U.Xtream.Parser;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace App.Player
{
    public sealed partial class PlayerPage : Page, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Only the left button is handled here. A double click toggles full screen. A single click
        /// starts a window drag only when mouseState is 2, and in any other state it does nothing.
        /// </summary>
        private void OnVideoMouseDown(object sender, MouseStateEventArgs e)
        {
            if (e.Button == MouseInput.Left)
            {
                if (e.ClickCount == 2)
                {
                    ToggleFullScreen();
                }
                else if (mouseState == 2)
                {
                    // The drag origin is kept in screen coordinates so that DragWindow can compare
                    // it with later screen points even while the window itself is moving.
                    dragStartPoint = this.PointToScreen(e.Location);
                    isDragging = true;
                    // Releasing capture on the owner window leaves the video surface free to
                    // deliver the move events that DragWindow consumes.
                    // PlaylistClickContext.HandleMouseUp clears isDragging to end the drag.
                    ownerWindow.ReleaseMouseCapture();
                }
            }
        }

        private void OpenContextMenu()
        {
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Moves the owner window by the cursor's movement since the last event. For example, a
        /// start of (100,100) and a new point of (110,95) add 10 to Left and subtract 5 from Top.
        /// </summary>
        private void DragWindow(object sender, MouseStateEventArgs e)
        {
            if (isDragging)
            {
                System.Windows.Point p = this.PointToScreen(e.Location);
                ownerWindow.Left += p.X - dragStartPoint.X;
                ownerWindow.Top += p.Y - dragStartPoint.Y;
                // The origin is advanced on each event so every move applies only its own
                // increment. Without this, the offset from the first point would be added again
                // and again, and the window would run away from the cursor.
                dragStartPoint = p;
            }

            // Every mouse move counts as activity, even when no drag is in progress, and this
            // keeps the controls visible.
            lastActivityUtc = DateTime.UtcNow;
        }

        private void ResetActivityTimer(object sender, System.EventArgs e)
        {
            // Backdates the activity time by 10 seconds, which is more than the 3000 ms threshold.
            // The next run of UpdateControlsVisibility therefore hides the controls at once,
            // unless the pointer is over a panel or the context menu is open.
            lastActivityUtc = DateTime.UtcNow.Subtract(System.TimeSpan.FromSeconds(10.0));
        }

        private void UpdateControlsVisibility(object sender, System.EventArgs e)
        {
            // Hides the controls only after 3000 ms without activity and only when the pointer is
            // over none of the playlist, controls, top bar or side border, and the context menu is
            // closed. If any of these fails, the show branch runs instead.
            if (DateTime.UtcNow.Subtract(lastActivityUtc).TotalMilliseconds >= 3000.0 &&
                !playlistPanel.IsMouseOver &&
                !controlsBar.IsMouseOver &&
                !topBar.IsMouseOver &&
                !contextMenu.IsOpen &&
                !sideBorder.IsMouseOver)
            {
                // An opacity above zero means the controls are not yet fully hidden. This check
                // keeps repeated calls from restarting the hide animation, and from resetting the
                // cursor, once the controls have faded out.
                if (controlsBar.Opacity > 0.0)
                {
                    videoView.VideoCursor = this.hiddenCursor;
                    // A clone is started so the shared resource storyboard is not modified when
                    // the Completed handler is attached. A new clone is made on each hide. The
                    // handler is attached before Begin, since each Begin's clocks copy the
                    // handlers the storyboard has at that moment.
                    var clone = ((System.Windows.Media.Animation.Storyboard)this.FindResource("HideControlsAnimation")).Clone();
                    clone.Completed += new System.EventHandler(OnHideStoryboardCompleted);
                    clone.Begin(topBar);
                    clone.Begin(controlsBar);
                    clone.Begin(sideBorder);
                    // Slides the side panel 60 units out past its right edge over 300 ms. The show
                    // branch and HidePlaylist animate the margin back to zero.
                    var doubleAnimation = new System.Windows.Media.Animation.ThicknessAnimation(new System.Windows.Thickness(0.0, 0.0, -60.0, 0.0), new System.TimeSpan(0, 0, 0, 0, 300));
                    sidePanel.BeginAnimation(System.Windows.FrameworkElement.MarginProperty, doubleAnimation);
                }
            }
            else
            {
                // Runs only while the controls are not fully opaque, so the show animation starts
                // once per fade-in and not on every call.
                if (controlsBar.Opacity < 1.0)
                {
                    videoView.VideoCursor = System.Windows.Forms.Cursors.Arrow;
                    var clone = ((System.Windows.Media.Animation.Storyboard)this.FindResource("ShowControlsAnimation")).Clone();
                    clone.Begin(topBar);
                    clone.Begin(controlsBar);
                    // The side strip is brought back only while the playlist panel is not visible.
                    // When the playlist is open, the strip stays collapsed.
                    if (playlistPanel.Visibility != System.Windows.Visibility.Visible)
                    {
                        var playlistClone = ((System.Windows.Media.Animation.Storyboard)this.FindResource("ShowPlaylistAnimation")).Clone();
                        // The panel is made visible before its animations begin, because
                        // OnHideStoryboardCompleted collapsed it at the end of the last hide.
                        sidePanel.Visibility = System.Windows.Visibility.Visible;
                        playlistClone.Begin(sideBorder);
                        var doubleAnimation = new System.Windows.Media.Animation.ThicknessAnimation(new System.Windows.Thickness(0.0), new System.TimeSpan(0, 0, 0, 0, 300));
                        sidePanel.BeginAnimation(System.Windows.FrameworkElement.MarginProperty, doubleAnimation);
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the hide storyboard clone completes, so the side panel collapses only after it
        /// has faded out.
        /// </summary>
        private void OnHideStoryboardCompleted(object sender, System.EventArgs e)
        {
            sidePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Chooses how to open a path from its upper-cased extension. .M3U and .M3U8 load as
        /// playlists. .XSPF, .PLS, .WPL and .CUE are handed to the player as a subtitle file, and
        /// only while media is loaded. Other extensions are checked against the image list, and any
        /// other file is ignored.
        /// </summary>
        private void LoadMedia(string path, int index)
        {
            var matcher = new TrackMatcher();
            matcher.page = this;
            matcher.key = path;
            matcher.index = index;
            matcher.expectedName = matcher.key.SafeExtension().FastToUpper();
            var context = new PlaylistLoadContext();
            context.matcher = matcher;
            switch (context.matcher.expectedName)
            {
                case ".M3U":
                case ".M3U8":
                    // A new token source is created for each playlist load. The overlay's cancel
                    // button and StreamLoadContext.OnCancelClick act on whatever source is stored
                    // in this field at the time.
                    loadCancellation = new CancellationTokenSource();
                    context.loadingPage = new ArcsHost();
                    context.loadingPage.CancelClick += new System.Windows.RoutedEventHandler(context.OnCancelClick);
                    ShowOverlay(context.loadingPage);
                    // Existing entries are cleared before the background load starts, so the new
                    // playlist does not get mixed with the old one.
                    playlistEntries.Clear();
                    // The token given to Task.Run only stops the task from starting if it is
                    // already cancelled. Once LoadPlaylistAsync is running, it has to watch the
                    // token itself.
                    Task.Run(new Func<Task>(context.LoadPlaylistAsync), loadCancellation.Token);
                    return;
                case ".XSPF":
                case ".PLS":
                case ".WPL":
                case ".CUE":
                    if (mpvPlayer.IsMediaLoaded)
                    {
                        // The current subtitle is removed before the new file is added, which
                        // leaves one external subtitle active.
                        mpvPlayer.RemoveSubtitle();
                        mpvPlayer.AddSubtitle(context.matcher.key);
                        NotificationMessage = StringResolver.Lookup(-465980597) + context.matcher.key.SafeFileName();
                    }
                    return;
                default:
                    {
                        // MatchesName is tested against each extension in FileExtensions.Images.
                        // The image is shown only on a match.
                        bool flag = FileExtensions.Images.AnyEnumerable(new Func<string, bool>(context.matcher.MatchesName));
                        if (flag)
                        {
                            var imageContext = new ImageShowContext();
                            imageContext.loadContext = context;
                            imageContext.fileName = context.matcher.key.SafeFileName();
                            imageContext.logoSize = MainWindow2.AppSettings.Instance.LogoSize;
                            // The image view is built on the UI thread through the dispatcher,
                            // because LoadMedia may be called from another thread.
                            UiDispatcher.Invoke(new Action(imageContext.Show));
                        }
                        return;
                    }
            }
        }

        /// <summary>
        /// Fills the video, audio and subtitle menus from TrackList. Each track pair supplies the
        /// menu header as its key and, as its value, the id that is compared with the player's
        /// current track to set the check mark. A category gets a menu only when it has more than
        /// one track, and pairs with an empty key are skipped.
        /// </summary>
        private void BuildTrackMenus()
        {
            var tracks = mpvPlayer.TrackList;
            if (tracks == null) return;
            if (tracks.Count == 0) return;
            const string videoKey = "Video";
            const string audioKey = "Audio";
            const string subtitleKey = "Subtitle";
            if (tracks.TryGetValue(videoKey, out var videoTracks))
            {
                if (videoTracks != null)
                {
                    if (videoTracks.Count > 1)
                    {
                        var tag = mpvPlayer.VideoTrack;

                        void list(KeyValuePair<string, string> track) {
                            if (track.Key.Any())
                            {
                                var menuItem = new MenuItem()
                                {
                                    Header = track.Key
                                };
                                if (tag == track.Value) menuItem.IsChecked = true;
                                menuItem.Click += new System.Windows.RoutedEventHandler(OnVideoTrackClick);
                                videoTrackMenu.Items.Add(menuItem);
                            }
                        }

                        videoTracks.ForEachEnumerable(list);
                        videoTrackMenu.IsEnabled = true;
                        // Marks the first item of the automatic track menu. The exception is
                        // ignored when that menu has no items or its first item is not a MenuItem.
                        try
                        {
                            ((MenuItem)autoTrackMenuItem.Items[0]).IsChecked = true;
                        }
                        catch { }
                    }
                }
            }

            if (tracks.TryGetValue(audioKey, out var audioTracks))
            {
                if (audioTracks != null)
                {
                    if (audioTracks.Count > 1)
                    {
                        var tag = mpvPlayer.AudioTrack;
                        void list(KeyValuePair<string, string> track)
                        {
                            if (track.Key.Any())
                            {
                                var menuItem = new MenuItem()
                                {
                                    Header = track.Key
                                };
                                if (tag == track.Value) menuItem.IsChecked = true;
                                menuItem.Click += new RoutedEventHandler(OnAudioTrackClick);
                                audioTrackMenu.Items.Add(menuItem);
                            }
                        }

                        audioTracks.ForEachEnumerable(list);
                        audioTrackMenu.IsEnabled = true;
                    }
                }
            }

            if (tracks.TryGetValue(subtitleKey, out var subtitleTracks))
            {
                if (subtitleTracks != null)
                {
                    if (subtitleTracks.Count > 1)
                    {
                        var tag = mpvPlayer.SubtitleTrack;
                        void list(KeyValuePair<string, string> track) {
                            if (track.Key.Any())
                            {
                                var menuItem = new MenuItem()
                                {
                                    Header = track.Key
                                };
                                if (tag == track.Value) menuItem.IsChecked = true;
                                menuItem.Click += new RoutedEventHandler(OnSubtitleTrackClick);
                                subtitleTrackMenu.Items.Add(menuItem);
                            }
                        }

                        subtitleTracks.ForEachEnumerable(list);
                        subtitleTrackMenu.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Undoes BuildTrackMenus. Each item's Click handler is removed, then the items are cleared
        /// and the menu is disabled. A removal made with a new delegate still matches, because
        /// delegates compare equal by target and method. Menus that are already empty stay as they
        /// are.
        /// </summary>
        private void ClearTrackMenus()
        {
            int count = videoTrackMenu.Items.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (videoTrackMenu.Items[i] is MenuItem menuItem)
                    {
                        menuItem.Click -= new System.Windows.RoutedEventHandler(OnVideoTrackClick);
                    }
                }

                videoTrackMenu.Items.Clear();
                videoTrackMenu.IsEnabled = false;
            }
            count = audioTrackMenu.Items.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (audioTrackMenu.Items[i] is MenuItem menuItem)
                    {
                        menuItem.Click -= new System.Windows.RoutedEventHandler(OnAudioTrackClick);
                    }
                }

                audioTrackMenu.Items.Clear();
                audioTrackMenu.IsEnabled = false;
            }
            count = subtitleTrackMenu.Items.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    if (subtitleTrackMenu.Items[i] is MenuItem menuItem)
                    {
                        menuItem.Click -= new System.Windows.RoutedEventHandler(OnSubtitleTrackClick);
                    }
                }

                subtitleTrackMenu.Items.Clear();
                subtitleTrackMenu.IsEnabled = false;
            }
        }

        private void ShowBuffering()
        {
            NotificationMessage = StringResolver.Lookup(-465974523);
        }

        /// <summary>
        /// Reloads the current stream URL under the shown title and resumes playback. Stop stays
        /// disabled until OnMediaLoaded enables it again.
        /// </summary>
        private void RestartStream()
        {
            stopMenuItem.IsEnabled = false;
            NotificationMessage = "Reloading...";
            mpvPlayer.Load(GetStreamUrl(), titleText.Text, true);
            mpvPlayer.Resume();
        }

        /// <summary>
        /// Does the same reload and resume as RestartStream.
        /// </summary>
        private void RetryStream()
        {
            stopMenuItem.IsEnabled = false;
            NotificationMessage = "Reloading...";
            mpvPlayer.Load(GetStreamUrl(), titleText.Text, true);
            mpvPlayer.Resume();
        }

        /// <summary>
        /// Enables play and stop, marks the state as playing and shows the loaded-media parts. It
        /// also shows the current EPG item as a notification when one is set.
        /// </summary>
        private void OnMediaLoaded()
        {
            playMenuItem.IsEnabled = true;
            ToggleIsPlaying = true;
            MediaLoadedVisibility = System.Windows.Visibility.Visible;
            if (currentEpgItem != null) EpgNotification = currentEpgItem;

            mpvPlayer.LoopTimeOut = 200;
            stopMenuItem.IsEnabled = true;
        }

        /// <summary>
        /// Reads duration and position from the player and formats them as position, separator,
        /// duration, for example "00:01:05" then the separator then "01:30:00", depending on
        /// ConvertSecToTime.
        /// </summary>
        private void UpdateTimeDisplay()
        {
            DurationPlayer = mpvPlayer.Duration;
            PositionPlayer = mpvPlayer.Position;
            CurrentTime = FormatTimeHelper.ConvertSecToTime(PositionPlayer) + StringResolver.Lookup(-465992392) + FormatTimeHelper.ConvertSecToTime(DurationPlayer);
        }

        /// <summary>
        /// Changes state and shows a notification only when the state actually changes, so repeated
        /// calls do not repeat the message. PausePlayback follows the same rule in the other
        /// direction.
        /// </summary>
        private void ResumePlayback()
        {
            if (!ToggleIsPlaying)
            {
                ToggleIsPlaying = true;
                NotificationMessage = StringResolver.Lookup(-465974541);
            }
        }

        private void PausePlayback()
        {
            if (ToggleIsPlaying)
            {
                ToggleIsPlaying = false;
                NotificationMessage = StringResolver.Lookup(-465974565);
            }
        }

        /// <summary>
        /// Copies an Xtream listing into a MagEpgItem: title and description become name and descr,
        /// the timestamps are copied as they are, and start and end become t_time and t_time_to.
        /// </summary>
        private void AddEpgItem(XtreamEpgListings listing)
        {
            EpgListItems.Add(new MagEpgItem()
            {
                name = listing.title,
                descr = listing.description,
                start_timestamp = listing.start_timestamp,
                stop_timestamp = listing.stop_timestamp,
                t_time = listing.start,
                t_time_to = listing.end
            });
        }

        /// <summary>
        /// Seeks by writing PositionPlayer back to the player. The write is marshalled to the UI
        /// thread and blocks until it has run.
        /// </summary>
        private void SyncPosition(object sender, System.EventArgs e)
        {
            UiDispatcher.Invoke(new System.Action(ApplySeekPosition));
        }

        private void ApplySeekPosition()
        {
            mpvPlayer.Position = PositionPlayer;
        }

        /// <summary>
        /// Both this and TriggerSecondaryAction go through the recording toggle with a null sender
        /// and empty routed arguments.
        /// </summary>
        private void TriggerPrimaryAction()
        {
            OnRecordClick(null, new System.Windows.RoutedEventArgs());
        }

        private void StartRecording()
        {
            // When no recording folder is set, a default under the Personal special folder is
            // saved into the settings, so later recordings reuse it.
            if (string.IsNullOrEmpty(MainWindow2.AppSettings.Instance.RecordingLocation))
            {
                MainWindow2.AppSettings.Instance.RecordingLocation = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992547));
            }

            recordMenuItem.IsChecked = true;

            // The file name is built from the recording folder with a timestamp, the "_rec_"
            // marker and a .dat extension.
            mpvPlayer.StartRecording(PathExtensions.CreateTimestampedFilePath(MainWindow2.AppSettings.Instance.RecordingLocation, "_rec_", ".dat"));

            NotificationMessage = StringResolver.Lookup(-465974596);
            recordIcon.Fill = (System.Windows.Media.Brush)this.FindResource("rec-active-icon");
            recordIndicator.IsActive = true;
            // The scheduled end is shown only while the recording dialog has an end set and it is
            // kept; otherwise the status line is collapsed and the schedule timer stopped.
            var currentListing = EpgHandlers.GetCurrentEpgListing();
            if (recordingState.IsEndEnabled() && currentListing != null)
            {
                statusText.Text = currentListing.ToString();
            }
            else
            {
                statusText.Text = StringExtensions.Empty;
                statusText.Visibility = Visibility.Collapsed;
                hideTimer.Stop();
            }
        }

        private void TriggerSecondaryAction()
        {
            OnRecordClick(null, new System.Windows.RoutedEventArgs());
        }

        /// <summary>
        /// Stops recording through the same toggle handler, and only when no scheduled start is
        /// pending. The recording date is reset first.
        /// </summary>
        private void StopRecordingIfIdle()
        {
            if (!recordingState.IsStartEnabled())
            {
                // The timer is stopped before the toggle so it cannot fire during or after the
                // stop.
                hideTimer.Stop();
                EpgHandlers.ResetRecordingDate();
                OnRecordClick(null, new System.Windows.RoutedEventArgs());
            }
        }

        private void CollapseSidePanel(object sender, System.EventArgs e)
        {
            sidePanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the playlist and clears its toggle. If the controls are at least partly visible,
        /// the side strip is slid back in, in the same way as the show branch of
        /// UpdateControlsVisibility.
        /// </summary>
        private void HidePlaylist(object sender, System.EventArgs e)
        {
            playlistPanel.Visibility = Visibility.Collapsed;
            TogglePlaylist = false;
            if (controlsBar.Opacity > 0.0)
            {
                var clone = ((System.Windows.Media.Animation.Storyboard)this.FindResource("ShowPlaylistAnimation")).Clone();
                sidePanel.Visibility = System.Windows.Visibility.Visible;
                clone.Begin(sideBorder);
                var doubleAnimation = new System.Windows.Media.Animation.ThicknessAnimation(new System.Windows.Thickness(0.0), new System.TimeSpan(0, 0, 0, 0, 300));
                sidePanel.BeginAnimation(System.Windows.FrameworkElement.MarginProperty, doubleAnimation);
            }
        }

        /// <summary>
        /// Captures one category and the page so that AddCategoryItem can run later, for example
        /// through a dispatcher. Each item stores the category id as a string in Tag and routes
        /// PreviewMouseDown to the page.
        /// </summary>
        private sealed class XtreamCategoryItemBuilder
        {
            public belreren.M3U.Xtream.Entities.XtreamCategory category;
            public PlayerPage page;

            internal void AddCategoryItem()
            {
                var listBoxItem = new System.Windows.Controls.ComboBoxItem()
                {
                    Content = category.category_name,
                    Tag = category.category_id.ToString(),
                    Focusable = true
                };
                listBoxItem.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(page.OnCategoryItemMouseDown);
                page.categoryComboBox.Items.Add(listBoxItem);
            }
        }

        private sealed class PlaylistClickContext
        {
            public object sender;
            public PlayerPage page;

            /// <summary>
            /// Every mouse-up ends any window drag. A right button opens the context menu. If the
            /// playlist is open and auto-hide is enabled, it is toggled closed using the sender
            /// captured in this context.
            /// </summary>
            internal void HandleMouseUp(object source, MouseStateEventArgs e)
            {
                page.isDragging = false;
                if (e.Button == MouseInput.Right)
                {
                    UiDispatcher.Invoke(new Action(page.OpenContextMenu));
                }
                if (page.TogglePlaylist && MainWindow2.AppSettings.Instance.AutohidePlaylist)
                {
                    UiDispatcher.Invoke(new Action(AutoHidePlaylist));
                }
            }

            internal void AutoHidePlaylist()
            {
                page.OnPlaylistToggleClick(sender, new RoutedEventArgs());
            }
        }

        private sealed class StreamLoadContext
        {
            public ArcsHost loadingPage;
            public string categoryKey;
            public PlayerPage page;

            /// <summary>
            /// Cancels the load and connect token sources, skipping any that are null or already
            /// cancelled. It then stops the loading arcs and closes the overlay on the UI thread.
            /// </summary>
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
                {
                    page.loadCancellation.Cancel();
                }
                if (page.connectCancellation != null && !page.connectCancellation.IsCancellationRequested)
                {
                    page.connectCancellation.Cancel();
                }
                UiDispatcher.Invoke(new Action(FinishCancel));
            }

            internal void FinishCancel()
            {
                loadingPage.IsArcsActive = false;
                page.CloseOverlay();
            }

            internal async Task LoadStreamAsync()
            {
                var resultContext = new PlaylistRefresher();
                resultContext.refreshContext = this;
                // When the key equals the resolved special value, null is passed in place of a
                // category id. Otherwise the key is sent as is.
                if (categoryKey == StringResolver.Lookup(-465980557))
                {
                    // Type 'X' loads through ConnectApi with server URL, user name, password and
                    // user agent. Any other type loads through PlayEntryResolver with the portal
                    // URL and MAC address.
                    if (page.playlistType == 'X')
                    {
                        resultContext.result = await ConnectApi.GetCategoryAsync(page.GetServerUrl(), page.GetUserName(), page.GetPassword(), page.GetUserAgent(), null, page.loadCancellation.Token);
                    }
                    else
                    {
                        resultContext.result = await PlayEntryResolver.GetCategoryAsync(null, page.GetPortalUrl(), page.GetMacAddress(), page.loadCancellation.Token);
                    }
                }
                else
                {
                    if (page.playlistType == 'X')
                    {
                        resultContext.result = await ConnectApi.GetCategoryAsync(page.GetServerUrl(), page.GetUserName(), page.GetPassword(), page.GetUserAgent(), categoryKey, page.loadCancellation.Token);
                    }
                    else
                    {
                        resultContext.result = await PlayEntryResolver.GetCategoryAsync(categoryKey, page.GetPortalUrl(), page.GetMacAddress(), page.loadCancellation.Token);
                    }
                }

                // The refresh runs on the UI thread at Send priority, and the returned task is
                // awaited so the refresh completes before the token sources are touched.
                await UiDispatcher.Invoke<Task>(new Func<Task>(resultContext.RefreshAsync), DispatcherPriority.Send);

                // After a load, its token source is cancelled and the field is cleared, so
                // OnCancelClick will skip it.
                if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
                {
                    page.loadCancellation.Cancel();
                    page.loadCancellation = null;
                }
                // A pending connect runs with the current connect token. With nothing pending,
                // that source is cancelled and cleared instead.
                if (page.IsConnectPending())
                {
                    await page.ConnectAsync(ConnectMode.Default, page.connectCancellation.Token);
                }
                else if (page.connectCancellation != null)
                {
                    page.connectCancellation.Cancel();
                    page.connectCancellation = null;
                }
            }
        }

        private sealed class CurrentProgramFilter
        {
            public long timestamp;

            /// <summary>
            /// Uses a half-open interval: start &lt;= timestamp &lt; stop. For an item from 1000 to
            /// 2000, a timestamp of 1999 matches but 2000 does not, so the next item starting at
            /// 2000 is the only match at that moment.
            /// </summary>
            internal bool IsCurrentProgram(MagEpgItem item) => item.start_timestamp <= timestamp && item.stop_timestamp > timestamp;
        }

        private sealed class PendingRequestContext
        {
            public string name;
            public TrackSelection Selection;
        }
    }
}
