using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using belreren.Classes;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace App.Player
{
	public sealed partial class PlayerPage : Page, INotifyPropertyChanged
	{
		private MpvPlayer mpvPlayer;

		private string libMpvPath;

		private CancellationTokenSource loadCancellation;

		private CancellationTokenSource connectCancellation;

		private CancellationTokenSource playCancellation;

		/// <summary>
		/// The number of plays started, so that a play can tell whether a newer one has begun.
		/// </summary>
		private int playCount;

		private MagEpgItem currentEpgItem;

		/// <summary>
		/// The window mode as an int (MainWindow2.WindowMode); 2 is Normal.
		/// </summary>
		private int mouseState = (int)MainWindow2.WindowMode.Normal;

		private bool isDragging;

		private Point dragStartPoint;

		private Window ownerWindow;

		private DateTime lastActivityUtc;

		/// <summary>
		/// A blank cursor: a transparent 1x1 icon, set on the video while the controls are hidden.
		/// </summary>
		private readonly System.Windows.Forms.Cursor hiddenCursor = new System.Windows.Forms.Cursor(new System.Drawing.Bitmap(1, 1).GetHicon());

		private DispatcherTimer controlsTimer;

		private DispatcherTimer positionTimer;

		private DispatcherTimer hideTimer;

		/// <summary>
		/// 'X' for an Xtream account; any other value is a portal or a plain playlist.
		/// </summary>
		private char playlistType;

		private readonly BulkObservableCollection<M3UEntry> playlistEntries = new BulkObservableCollection<M3UEntry>();

		private readonly BulkObservableCollection<M3UEntry> allEntries = new BulkObservableCollection<M3UEntry>();

		private readonly BulkObservableCollection<M3UEntry> playlistItems = new BulkObservableCollection<M3UEntry>();

		private readonly Account account;

		private readonly MagUserInfo userInfo;

		private string token;

		private string currentUrl;

		private bool repeat;

		private bool userInfoLoading;

		private bool snapshotBusy;

		private bool playerEventsAttached;

		private bool closing;

		private string notificationMessage;

		private double volumePlayer;

		private double positionPlayer;

		private double durationPlayer;

		private string currentTime;

		private bool toggleIsPlaying;

		private bool togglePlaylist;

		private Visibility mediaLoadedVisibility = Visibility.Collapsed;

		private ObservableCollection<MagEpgItem> epgListItems;

		private MagEpgItem epgNotification;

		/// <summary>
		/// Opens the player for a saved account, or an empty player for files and addresses when
		/// account is null. The mpv library is looked for next to the program.
		/// </summary>
		public PlayerPage(Account account, MagUserInfo userInfo)
		{
			this.libMpvPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libmpv-2.dll");
			this.account = account;
			this.userInfo = userInfo;
			this.playlistType = account != null && account.Username.Any() ? 'X' : char.MinValue;
			this.volumePlayer = MainWindow2.AppSettings.Instance.Volume;
			this.InitializeComponent();
			this.channelList.ItemsSource = this.playlistEntries;
			this.categoryList.ItemsSource = this.allEntries;
			this.episodeList.ItemsSource = this.playlistItems;
			this.playlistPanel.IsVisibleChanged += (sender, e) => this.UpdateVideoSize();
			this.Loaded += this.OnPageLoaded;
			this.KeyDown += this.OnPageKeyDown;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The on-screen message; it stays empty while the on-screen display is off in the settings.
		/// </summary>
		public string NotificationMessage
		{
			get => this.notificationMessage;
			set
			{
				this.notificationMessage = MainWindow2.AppSettings.Instance.IsOsd ? value : StringExtensions.Empty;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Also sets the player's volume and the saved volume.
		/// </summary>
		public double VolumePlayer
		{
			get => this.volumePlayer;
			set
			{
				this.volumePlayer = value;
				if (this.mpvPlayer != null)
				{
					this.mpvPlayer.Volume = (int)value;
				}
				MainWindow2.AppSettings.Instance.Volume = value;
				this.OnPropertyChanged();
			}
		}

		public double PositionPlayer
		{
			get => this.positionPlayer;
			set
			{
				this.positionPlayer = value;
				this.OnPropertyChanged();
			}
		}

		public double DurationPlayer
		{
			get => this.durationPlayer;
			set
			{
				this.durationPlayer = value;
				this.OnPropertyChanged();
			}
		}

		public string CurrentTime
		{
			get => this.currentTime;
			set
			{
				this.currentTime = value;
				this.OnPropertyChanged();
			}
		}

		public bool ToggleIsPlaying
		{
			get => this.toggleIsPlaying;
			set
			{
				this.toggleIsPlaying = value;
				this.OnPropertyChanged();
			}
		}

		public bool TogglePlaylist
		{
			get => this.togglePlaylist;
			set
			{
				this.togglePlaylist = value;
				this.OnPropertyChanged();
			}
		}

		public Visibility MediaLoadedVisibility
		{
			get => this.mediaLoadedVisibility;
			set
			{
				this.mediaLoadedVisibility = value;
				this.OnPropertyChanged();
			}
		}

		public ObservableCollection<MagEpgItem> EpgListItems
		{
			get => this.epgListItems;
			set
			{
				this.epgListItems = value;
				this.OnPropertyChanged();
			}
		}

		public MagEpgItem EpgNotification
		{
			get => this.epgNotification;
			set
			{
				this.epgNotification = value;
				this.OnPropertyChanged();
			}
		}

		private char sourceType => this.playlistType;

		private char connectionType => this.playlistType;

		private BulkObservableCollection<M3UEntry> secondaryEntries => this.allEntries;

		private BulkObservableCollection<M3UEntry> tertiaryEntries => this.playlistItems;

		/// <summary>
		/// The list a category connect fills, cleared before it starts.
		/// </summary>
		private BulkObservableCollection<M3UEntry> categoryItems => this.allEntries;

		/// <summary>
		/// The token of the logo pass after a load is the connect token.
		/// </summary>
		private CancellationTokenSource entriesCancellation
		{
			get => this.connectCancellation;
			set => this.connectCancellation = value;
		}

		private void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private Account GetAccount() => this.account;

		private string GetServerUrl() => this.account?.Address;

		private string GetUserName() => this.account?.Username;

		private string GetPassword() => this.account?.Password;

		private string GetMacAddress() => this.account?.Mac;

		/// <summary>
		/// The portal address, set only for an account with a MAC address; empty means no portal.
		/// </summary>
		private string GetPortalUrl() => this.account != null && this.account.Mac.Any() ? this.account.Address : StringExtensions.Empty;

		/// <summary>
		/// The agent sent with the Xtream requests: the player's user agent from the settings.
		/// </summary>
		private string GetUserAgent() => MainWindow2.AppSettings.Instance.PlayerUserAgent;

		private string GetToken() => this.token;

		private void SetToken(string value)
		{
			this.token = value;
		}

		private MagUserInfo GetUserInfo() => this.userInfo;

		private bool IsUserInfoLoading() => this.userInfoLoading;

		private void SetUserInfoLoading(bool loading)
		{
			this.userInfoLoading = loading;
		}

		private bool IsSnapshotBusy() => this.snapshotBusy;

		private void SetSnapshotBusy(bool busy)
		{
			this.snapshotBusy = busy;
		}

		private bool ArePlayerEventsAttached() => this.playerEventsAttached;

		private void SetPlayerEventsAttached(bool attached)
		{
			this.playerEventsAttached = attached;
		}

		private bool IsClosing() => this.closing;

		/// <summary>
		/// The logo columns, the category box, the list header and the logo pass after a load follow
		/// the logo setting.
		/// </summary>
		private bool IsLogoEnabled() => MainWindow2.AppSettings.Instance.IsLogo;

		/// <summary>
		/// Shows the loading indicator and the buffering notice while a play resolves and starts.
		/// </summary>
		private void SetLoadingState(bool busy)
		{
			this.loadingIndicator.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
			if (busy)
			{
				this.ShowBuffering();
			}
		}

		/// <summary>
		/// Repeat makes the player loop the media and lets a failed stream be retried.
		/// </summary>
		private void SetRepeat(bool value)
		{
			this.repeat = value;
			this.mpvPlayer.Loop = value;
		}

		private bool CanRetryStream() => this.repeat;

		private void SetCurrentUrl(string url)
		{
			this.currentUrl = url;
		}

		private string GetStreamUrl() => this.currentUrl;

		/// <summary>
		/// The layout before the player exists: the drop hint shows while the empty player, which
		/// waits for files and addresses, has nothing in its list; an account fills its own list.
		/// </summary>
		private void PrepareLayout()
		{
			this.emptyHint.Visibility = this.GetAccount() == null && this.playlistEntries.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Names the missing library in the title line; the page stays without a player until the
		/// user goes back.
		/// </summary>
		private Task ShowMissingLibraryAsync()
		{
			this.titleText.Text = this.libMpvPath;
			this.NotificationMessage = this.libMpvPath;
			return Task.CompletedTask;
		}

		/// <summary>
		/// The video keeps clear of the open playlist, because the hosted video window would cover
		/// anything drawn over it.
		/// </summary>
		private void UpdateVideoSize()
		{
			double right = this.playlistPanel.Visibility == Visibility.Visible ? this.playlistPanel.Width : 0.0;
			this.videoView.Margin = new Thickness(0.0, 0.0, double.IsNaN(right) ? 0.0 : right, 0.0);
		}

		/// <summary>
		/// Runs when the player's tracks change, before the track menus are built again: the old
		/// menu items are removed so the rebuild does not add them twice.
		/// </summary>
		private void UpdateControls()
		{
			UiDispatcher.Invoke(new Action(this.ClearTrackMenus));
		}

		/// <summary>
		/// Enters full screen from the normal window; from full screen or the mini player it goes
		/// back to the normal window.
		/// </summary>
		private void ToggleFullScreen()
		{
			MainWindow2.WindowMode mode = (MainWindow2.WindowMode)this.mouseState;
			this.mouseState = (int)MainWindow2.ApplyWindowMode(mode == MainWindow2.WindowMode.Normal ? MainWindow2.WindowMode.FullScreen : mode);
		}

		/// <summary>
		/// Flips the saved repeat setting, its icon and the player's loop.
		/// </summary>
		private void ToggleLoop()
		{
			bool repeatOn = !MainWindow2.AppSettings.Instance.Repeat;
			MainWindow2.AppSettings.Instance.Repeat = repeatOn;
			this.repeatIcon.Data = (Geometry)this.FindResource(StringResolver.Lookup(repeatOn ? -465974232 : -465974222));
			this.SetRepeat(repeatOn);
		}

		/// <summary>
		/// A stream that failed and may not be retried is stopped, so the controls show it stopped
		/// and the error notice stays.
		/// </summary>
		private void PlayFallbackStream()
		{
			this.mpvPlayer.Stop();
			this.ShowStopped();
		}

		private void ShowStopped()
		{
			this.positionTimer?.Stop();
			this.ToggleIsPlaying = false;
			this.MediaLoadedVisibility = Visibility.Collapsed;
			this.stopMenuItem.IsEnabled = false;
		}

		/// <summary>
		/// Closes the context menu and the page's popups before a play.
		/// </summary>
		private void CloseOverlays(object sender, RoutedEventArgs e)
		{
			this.contextMenu.IsOpen = false;
			this.recordingPopup.IsOpen = false;
			this.keyboardPopup.IsOpen = false;
		}

		private void TogglePlaylistPanel()
		{
			if (this.TogglePlaylist)
			{
				this.HidePlaylist(null, EventArgs.Empty);
			}
			else
			{
				this.ShowPlaylistPanel();
			}
		}

		/// <summary>
		/// Slides the playlist in from the right edge; it takes the side panel's place.
		/// </summary>
		private void ShowPlaylistPanel()
		{
			double width = this.playlistPanel.Width;
			this.sidePanel.Visibility = Visibility.Collapsed;
			this.playlistPanel.Visibility = Visibility.Visible;
			this.TogglePlaylist = true;
			ThicknessAnimation slide = new ThicknessAnimation(new Thickness(0.0, 0.0, -width, 0.0), new Thickness(0.0), new TimeSpan(0, 0, 0, 0, 300));
			this.playlistPanel.BeginAnimation(FrameworkElement.MarginProperty, slide);
		}

		/// <summary>
		/// Keys act on the player, so without one they are left to the controls.
		/// </summary>
		private void OnPageKeyDown(object sender, KeyEventArgs e)
		{
			if (this.mpvPlayer == null)
			{
				return;
			}
			KeyDownStateMachine stateMachine = new KeyDownStateMachine();
			stateMachine.builder = AsyncVoidMethodBuilder.Create();
			stateMachine.sender = sender;
			stateMachine.args = e;
			stateMachine.page = this;
			stateMachine.state = -1;
			AsyncVoidMethodBuilder methodBuilder = stateMachine.builder;
			methodBuilder.Start(ref stateMachine);
		}

		/// <summary>
		/// Plays the entry under the cursor; other rows (series items) are left to their own handler.
		/// </summary>
		private void OnListDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if ((sender as Selector)?.SelectedItem is M3UEntry entry)
			{
				this.PlayMediaEntry(entry);
			}
		}

		/// <summary>
		/// Each wheel step changes the volume by 5 within 0 and 100.
		/// </summary>
		private void OnVideoMouseWheel(object sender, MouseStateEventArgs e)
		{
			double volume = this.VolumePlayer + (e.Delta > 0 ? 5.0 : -5.0);
			this.VolumePlayer = Math.Max(0.0, Math.Min(100.0, volume));
			this.lastActivityUtc = DateTime.UtcNow;
		}

		private void OnPositionTimerTick(object sender, EventArgs e)
		{
			this.UpdateTimeDisplay();
		}

		/// <summary>
		/// The scheduled-recording clock. At the dialog's start time the recording starts once; at
		/// the end time it stops, or the schedule just ends when no recording runs.
		/// </summary>
		private void OnHideTimerTick(object sender, EventArgs e)
		{
			DateTime now = DateTime.Now;
			if (this.recordingState.IsStartEnabled())
			{
				if (now >= this.recordingState.GetStartDate().Date.AddHours(this.recordingState.GetStartHour()).AddMinutes(this.recordingState.GetStartMinute()))
				{
					this.recordingState.SetStartEnabled(false);
					if (!this.recordIndicator.IsActive)
					{
						this.TriggerPrimaryAction();
					}
				}
			}
			else if (EpgHandlers.GetCurrentEpgListing() is DateTime end && now >= end)
			{
				if (this.recordIndicator.IsActive)
				{
					this.StopRecordingIfIdle();
				}
				else
				{
					this.hideTimer.Stop();
					EpgHandlers.ResetRecordingDate();
				}
			}
		}

		private void OnMediaPaused(object sender, EventArgs e)
		{
			UiDispatcher.Post(this.PausePlayback);
		}

		private void OnMediaResumed(object sender, EventArgs e)
		{
			UiDispatcher.Post(this.ResumePlayback);
		}

		private void OnMediaLoaded(object sender, EventArgs e)
		{
			UiDispatcher.Post(() =>
			{
				this.OnMediaLoaded();
				this.positionTimer.Start();
			});
		}

		private void OnMediaFinished(object sender, EventArgs e)
		{
			UiDispatcher.Post(this.ShowStopped);
		}

		private void OnMediaUnloaded(object sender, EventArgs e)
		{
			this.ResetTrackMenus();
			UiDispatcher.Post(this.ShowStopped);
		}

		private void OnMediaTracksChanged(object sender, EventArgs e)
		{
			AfterShowStateMachine stateMachine = new AfterShowStateMachine();
			stateMachine.builder = AsyncVoidMethodBuilder.Create();
			stateMachine.sender = sender;
			stateMachine.eventData = e;
			stateMachine.owner = this;
			stateMachine.state = -1;
			AsyncVoidMethodBuilder methodBuilder = stateMachine.builder;
			methodBuilder.Start(ref stateMachine);
		}

		/// <summary>
		/// Selects the clicked video track; with no menu item (Ctrl+A) the track after the checked
		/// one is selected, wrapping to the first.
		/// </summary>
		private void OnVideoTrackClick(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem == null)
			{
				int next = 0;
				for (int i = 0; i < this.videoTrackMenu.Items.Count; i++)
				{
					if (this.videoTrackMenu.Items[i] is MenuItem item && item.IsChecked)
					{
						next = (i + 1) % this.videoTrackMenu.Items.Count;
					}
				}
				menuItem = this.videoTrackMenu.Items[next] as MenuItem;
			}
			if (menuItem != null)
			{
				TrackMenuContext context = new TrackMenuContext();
				context.TrackName = (string)menuItem.Header;
				context.Page = this;
				this.videoTrackMenu.Items.ForEachEnumerable<object>(context.OnTrackMenuClick);
				context.ApplyVideoTrack();
			}
		}

		private void OnAudioTrackClick(object sender, RoutedEventArgs e)
		{
			AudioTrackHandler handler = new AudioTrackHandler();
			handler.trackName = (string)((MenuItem)sender).Header;
			handler.page = this;
			this.audioTrackMenu.Items.ForEachEnumerable<object>(handler.UpdateAudioTrackItem);
			handler.ApplyAudioTrack();
		}

		private void OnTrackMenuItemClick(object sender, RoutedEventArgs e)
		{
			this.OnAudioTrackClick(sender, e);
		}

		private void OnSubtitleTrackClick(object sender, RoutedEventArgs e)
		{
			SubtitleTrackSelector selector = new SubtitleTrackSelector();
			selector.header = (string)((MenuItem)sender).Header;
			selector.page = this;
			this.subtitleTrackMenu.Items.ForEachEnumerable<object>(selector.MarkChecked);
			selector.ApplySubtitleTrack();
		}

		/// <summary>
		/// Toggles recording of the playing media: a running recording stops, otherwise one starts.
		/// </summary>
		private void OnRecordClick(object sender, RoutedEventArgs e)
		{
			if (this.recordIndicator.IsActive)
			{
				this.mpvPlayer.StopRecording();
				this.recordMenuItem.IsChecked = false;
				this.recordIcon.SetResourceReference(Shape.FillProperty, "ForegroundBrush");
				this.recordIndicator.IsActive = false;
				this.statusText.Text = StringExtensions.Empty;
				this.statusText.Visibility = Visibility.Collapsed;
			}
			else if (this.mpvPlayer != null && this.mpvPlayer.IsMediaLoaded)
			{
				this.statusText.Visibility = Visibility.Visible;
				this.StartRecording();
			}
		}

		/// <summary>
		/// Pauses or resumes the loaded media; with none loaded, the last stream plays again.
		/// </summary>
		private void OnPlayPauseClick(object sender, RoutedEventArgs e)
		{
			if (this.mpvPlayer == null)
			{
				return;
			}
			if (this.mpvPlayer.IsMediaLoaded)
			{
				if (this.ToggleIsPlaying)
				{
					this.mpvPlayer.Pause();
				}
				else
				{
					this.mpvPlayer.Resume();
				}
			}
			else if (this.GetStreamUrl().Any())
			{
				this.RestartStream();
			}
		}

		private void OnStopClick(object sender, RoutedEventArgs e)
		{
			this.mpvPlayer.Stop();
		}

		private void OnPlaylistToggleClick(object sender, RoutedEventArgs e)
		{
			this.TogglePlaylistPanel();
		}

		private void OnRestartStreamClick(object sender, RoutedEventArgs e)
		{
			if (this.GetStreamUrl().Any())
			{
				this.RestartStream();
			}
		}

		private void OnRetryStreamClick(object sender, RoutedEventArgs e)
		{
			if (this.GetStreamUrl().Any())
			{
				this.RetryStream();
			}
		}

		private void OnLoopClick(object sender, RoutedEventArgs e)
		{
			if (this.mpvPlayer != null)
			{
				this.ToggleLoop();
			}
		}

		private void OnFullScreenClick(object sender, RoutedEventArgs e)
		{
			this.ToggleFullScreen();
		}

		private void OnMiniPlayerClick(object sender, RoutedEventArgs e)
		{
			this.mouseState = (int)MainWindow2.ApplyWindowMode(MainWindow2.WindowMode.MiniPlayer);
		}

		/// <summary>
		/// Shows or hides the programme guide in the playlist, opening the playlist if needed.
		/// </summary>
		private void OnDetailsClick(object sender, RoutedEventArgs e)
		{
			this.detailsPanel.Visibility = this.detailsPanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
			if (!this.TogglePlaylist)
			{
				this.ShowPlaylistPanel();
			}
		}

		/// <summary>
		/// Leaves the player for the settings page.
		/// </summary>
		private void OnSettingsClick(object sender, RoutedEventArgs e)
		{
			this.OnBackClick(sender, e);
			MainWindow2.ShowOverlayElement(new SettingsPage());
		}

		/// <summary>
		/// Opens the recording dialog set to now: OK starts the recording at its start time and stops
		/// it at its end time.
		/// </summary>
		private void OnStartRecordingClick(object sender, RoutedEventArgs e)
		{
			this.recordingState.ResetToNow();
			this.recordingPopup.IsOpen = true;
		}

		/// <summary>
		/// Shows the keyboard shortcuts.
		/// </summary>
		private void OnSecondaryActionClick(object sender, RoutedEventArgs e)
		{
			this.keyboardPopup.IsOpen = true;
		}

		private void OnCancelKeyboardClick(object sender, RoutedEventArgs e)
		{
			this.keyboardPopup.IsOpen = false;
		}

		/// <summary>
		/// Keeps the chosen end time and starts the clock that starts and stops the recording.
		/// </summary>
		private void OnOkRecClick(object sender, RoutedEventArgs e)
		{
			this.recordingPopup.IsOpen = false;
			if (this.recordingState.IsEndEnabled())
			{
				EpgHandlers.SetRecordingDate(this.recordingState.GetEndDate().Date.AddHours(this.recordingState.GetEndHour()).AddMinutes(this.recordingState.GetEndMinute()));
			}
			else
			{
				EpgHandlers.ResetRecordingDate();
			}
			if (this.hideTimer != null && (this.recordingState.IsStartEnabled() || this.recordingState.IsEndEnabled()))
			{
				this.hideTimer.Start();
			}
		}

		/// <summary>
		/// Drops the schedule; a recording that already runs goes on until it is toggled off.
		/// </summary>
		private void OnCancelRecClick(object sender, RoutedEventArgs e)
		{
			this.recordingPopup.IsOpen = false;
			this.hideTimer?.Stop();
			EpgHandlers.ResetRecordingDate();
		}

		/// <summary>
		/// Leaves the player: playback and timers stop, the window returns to its normal mode, the
		/// player's host is told, and the page under it shows again.
		/// </summary>
		private void OnBackClick(object sender, RoutedEventArgs e)
		{
			this.closing = true;
			this.CloseOverlays(sender, e);
			this.controlsTimer?.Stop();
			this.positionTimer?.Stop();
			this.hideTimer?.Stop();
			this.mpvPlayer?.Stop();
			if (this.mouseState != (int)MainWindow2.WindowMode.Normal)
			{
				this.mouseState = (int)MainWindow2.ApplyWindowMode(MainWindow2.WindowMode.Normal);
			}
			MainWindow2.RequestShutdown();
			MainWindow2.ShowDimOverlay();
			MainWindow2.PopPage();
		}
	}
}
