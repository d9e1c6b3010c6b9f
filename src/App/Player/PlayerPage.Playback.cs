/*
 * Sets up the playback page and plays playlist entries through an mpv-based player. The load
 * handler creates or reuses the player and loads its config file. It then restores layout and
 * settings, wires mouse, list and drag-and-drop events, and starts the timers. PlayMediaEntry
 * expects that player to be set. It turns an entry into a stream link, in one of several ways,
 * then configures and loads the player and fills in the logo and programme-guide list. Each play
 * takes a number from a shared counter, so only the newest play updates the page. Small nested
 * classes hold the values that event and dispatcher callbacks need.
 */
using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace App.Player
{
	public sealed partial class PlayerPage : Page, INotifyPropertyChanged
	{
		/// <summary>
		/// Runs as an async void event handler, so any exception escapes to the dispatcher rather
		/// than to a caller.
		/// </summary>
		private async void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			// The mouse-up handler wired below is a method of this object, so the page and the
			// original sender go with it.
			PlaylistClickContext capture = new PlaylistClickContext();
			capture.page = this;
			capture.sender = sender;
			// When the native library file is absent, the handler shows the message and returns.
			// It creates no player and attaches no handlers or timers.
			if (!File.Exists(this.libMpvPath))
			{
				await UiDispatcher.Invoke<Task>(new Func<Task>(this.ShowMissingLibraryAsync), DispatcherPriority.Send);
				return;
			}
			UiDispatcher.Invoke(new Action(this.PrepareLayout));
			// The player is created only when absent, so a reload reuses the same instance. The
			// volume setting is cast to int, which drops any fraction: 42.7 becomes 42.
			if (this.mpvPlayer == null)
			{
				this.mpvPlayer = new MpvPlayer(this.libMpvPath)
				{
					Loop = false,
					Volume = (int)MainWindow2.AppSettings.Instance.Volume,
					AutoPlay = true,
					KeepOpen = libmpv.Player.Keepopen.KeepOpen.Yes
				};
			}
			// This block runs for a new or a reused player, so the config file is read again and
			// the view is rebound on every load.
			if (this.mpvPlayer != null)
			{
				string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResolver.Lookup(-465974177));
				this.mpvPlayer.LoadConfig(configPath);
				this.videoView.Player = this.mpvPlayer;
			}
			MainWindow2.RequestRestart();
			MainWindow2.HideDimOverlay();
			this.rootGrid.Focus();
			double playlistWidth = MainWindow2.AppSettings.Instance.PlaylistWidth;
			this.playlistPanel.Width = playlistWidth;
			// The result is always the negative of the width. A width of 300 gives a right margin
			// of -300.
			double marginRight = playlistWidth - playlistWidth * 2.0;
			this.playlistPanel.Margin = new Thickness(0.0, 0.0, marginRight, 0.0);
			if (MainWindow2.AppSettings.Instance.Repeat)
			{
				// Picks the repeat icon geometry by resource key from the saved setting. WPF's
				// FindResource throws when a key is not found.
				this.repeatIcon.Data = (Geometry)this.FindResource(StringResolver.Lookup(-465974232));
			}
			else
			{
				this.repeatIcon.Data = (Geometry)this.FindResource(StringResolver.Lookup(-465974222));
			}
			this.ownerWindow = Application.Current.MainWindow;
			this.videoView.VideoMouseDown += this.OnVideoMouseDown;
			this.videoView.VideoMouseUp += capture.HandleMouseUp;
			this.lastActivityUtc = DateTime.UtcNow;
			this.videoView.VideoMouseMove += this.DragWindow;
			this.videoView.VideoMouseLeave += this.ResetActivityTimer;
			this.videoView.VideoMouseWheel += this.OnVideoMouseWheel;
			// Ticks every 500 ms at Background priority, so the ticks wait behind pending input
			// and rendering work.
			this.controlsTimer = new DispatcherTimer(DispatcherPriority.Background)
			{
				Interval = TimeSpan.FromMilliseconds(500.0),
				IsEnabled = true
			};
			this.controlsTimer.Tick += this.UpdateControlsVisibility;
			this.controlsTimer.Start();
			this.videoView.Visibility = Visibility.Visible;
			this.playlistPanel.Visibility = Visibility.Collapsed;
			// Runs after the playlist is collapsed, so the video is sized without the panel.
			this.UpdateVideoSize();
			this.controlsPanel.Visibility = Visibility.Visible;
			// All three lists share one double-click handler.
			this.channelList.MouseDoubleClick += this.OnListDoubleClick;
			this.seriesList.MouseDoubleClick += this.OnListDoubleClick;
			this.episodeList.MouseDoubleClick += this.OnListDoubleClick;
			// Drag handlers are attached to both the page and the channel list. PreviewDragOver is
			// the tunnelling event, so it runs before child controls handle the drag.
			this.Drop += this.OnDrop;
			this.DragEnter += this.OnDragEnter;
			this.PreviewDragOver += this.OnDragOver;
			this.DragLeave += this.OnDragLeave;
			this.channelList.AllowDrop = true;
			this.channelList.Drop += this.OnDrop;
			this.channelList.DragEnter += this.OnDragEnter;
			this.channelList.PreviewDragOver += this.OnDragOver;
			this.channelList.DragLeave += this.OnDragLeave;
			// These sliders carry the saved picture settings into the player, because each play
			// reads them back just before loading a stream.
			this.contrastSlider.Value = MainWindow2.AppSettings.Instance.Contrast;
			this.brightnessSlider.Value = MainWindow2.AppSettings.Instance.Brightness;
			this.saturationSlider.Value = MainWindow2.AppSettings.Instance.Saturation;
			this.hueSlider.Value = MainWindow2.AppSettings.Instance.Hue;
			// Created disabled, so its tick handler does nothing until the timer is enabled.
			this.hideTimer = new DispatcherTimer
			{
				Interval = TimeSpan.FromSeconds(2.0),
				IsEnabled = false
			};
			this.hideTimer.Tick += this.OnHideTimerTick;
		}

		/// <summary>
		/// Async void: ends early when the page is closing. Exceptions thrown during resolution or
		/// loading become the notification message in the catch below.
		/// </summary>
		private async void PlayMediaEntry(M3UEntry entry)
		{
			if (this.IsClosing())
			{
				return;
			}
			// Each play takes the next number. Once a newer play has started, this one stops at
			// its next await, so it loads no stale stream and leaves the newer play's source alone.
			int play = ++this.playCount;
			this.SetLoadingState(true);
			// The stop menu item stays disabled here; this method never turns it back on.
			this.stopMenuItem.IsEnabled = false;
			// Attaches the position timer and the player events once, guarded by a flag. Without
			// the flag, every play would add duplicate subscriptions and each handler would run
			// several times per event.
			if (!this.ArePlayerEventsAttached())
			{
				this.positionTimer = new DispatcherTimer(DispatcherPriority.Background)
				{
					Interval = new TimeSpan(0, 0, 0, 0, 500),
					IsEnabled = false
				};
				this.positionTimer.Tick += this.OnPositionTimerTick;
				this.mpvPlayer.MediaPaused += this.OnMediaPaused;
				this.mpvPlayer.MediaResumed += this.OnMediaResumed;
				this.mpvPlayer.MediaLoaded += this.OnMediaLoaded;
				this.mpvPlayer.MediaError += this.MpvPlayer_MpvEncounteredError;
				this.mpvPlayer.MediaFinished += this.OnMediaFinished;
				this.mpvPlayer.MediaUnloaded += this.OnMediaUnloaded;
				this.mpvPlayer.MediaTracksChanged += this.OnMediaTracksChanged;
				this.SetPlayerEventsAttached(true);
			}
			// Clears the logo on all three surfaces, so the previous entry's logo doesn't show
			// while the new one loads.
			this.logoImage.Visibility = Visibility.Collapsed;
			this.infoOverlay.LogoImage.Visibility = Visibility.Collapsed;
			this.logoImage.Source = null;
			this.infoOverlay.LogoImage.Source = null;
			this.miniInfoBar.LogoImage.Source = null;
			this.miniInfoBar.LogoImage.Visibility = Visibility.Collapsed;
			// Repeat is off while switching and is restored from settings just before the new
			// stream loads.
			this.SetRepeat(false);
			// LoopTimeOut is 50 during the stop and wait below, then 100 for resolution and
			// loading.
			this.mpvPlayer.LoopTimeOut = 50;
			this.CloseOverlays(null, new RoutedEventArgs());
			// Stops any loaded media and waits one second. If another play started meanwhile, this
			// one returns without touching the player again.
			if (this.mpvPlayer.IsMediaLoaded)
			{
				this.mpvPlayer.Stop();
				await Task.Delay(1000);
				if (play != this.playCount)
				{
					return;
				}
			}
			// Failures of these two property writes are swallowed, so a rejected property does not
			// stop playback.
			try
			{
				this.mpvPlayer.Api.SetPropertyString(StringResolver.Lookup(-465980677), StringResolver.Lookup(-465980687));
				this.mpvPlayer.Api.SetPropertyString(StringResolver.Lookup(-465980722), StringResolver.Lookup(-465980687));
			}
			catch
			{
			}
			this.mpvPlayer.LoopTimeOut = 100;
			try
			{
				try
				{
					// A null entry or an empty URL skips everything here. The finally block still
					// clears the loading state.
					if (entry != null && entry.Url.Any())
					{
						// Any earlier play's source is cancelled, disposed and replaced, so each play
						// starts with a new cancellation token.
						if (this.playCancellation != null)
						{
							this.playCancellation.Cancel();
							this.playCancellation.Dispose();
							this.playCancellation = null;
						}
						this.playCancellation = new CancellationTokenSource();
						PlayEntry playEntry = null;
						string link = null;
						// Without a portal URL, connection type 'X' builds the link from the
						// account details. For live streams that build uses a fixed looked-up
						// value in place of the entry id. Any other connection type uses the raw
						// URL trimmed.
						if (this.GetPortalUrl().IsNullOrEmpty())
						{
							if (this.connectionType == 'X')
							{
								link = ConnectApi.BuildStreamUrl(this.GetAccount(), this.GetUserName(), this.GetPassword(), this.GetServerUrl(), entry.Url, entry.UrlType, entry.StreamType, (entry.UrlType == ConnectMode.Live) ? StringResolver.Lookup(-465980732) : entry.Id, StringResolver.Lookup(-465980717));
							}
							else
							{
								link = entry.Url.SafeTrim();
							}
						}
						else
						{
							bool isRedirected = entry.Url.IndexOfAnyArray(new string[]
							{
								StringResolver.Lookup(-465980760),
								StringResolver.Lookup(-465980744)
							}, StringComparison.CurrentCulture) != -1;
							// Both are plain flags. With UseHttpTmpLink 0 and no match, useTmpLink
							// is false and the else branch handles the entry.
							bool useTmpLink = entry.UseHttpTmpLink != 0 | isRedirected;
							if (entry.UrlType == ConnectMode.Live & useTmpLink)
							{
								// A null token becomes an empty string for the first attempt. The
								// retry below passes null explicitly.
								if (this.GetToken() == null)
								{
									this.SetToken(string.Empty);
								}
								if (!isRedirected)
								{
									// Rewrites the URL on the entry object itself from its id. The
									// format is picked by the URL's prefix. Redirected URLs are
									// left unchanged.
									entry.Url = entry.Url.StartsWith(StringResolver.Lookup(-465980792)) ? string.Format(StringResolver.Lookup(-465980803), entry.Id) : string.Format(StringResolver.Lookup(-465980795), entry.Id);
								}
								// Tries the stored token first. The play counter is checked after
								// every await.
								playEntry = await PlayEntryResolver.ResolveAsync(ConnectMode.Live, this.GetPortalUrl(), entry.Url, entry.Id, this.GetToken(), this.playCancellation.Token);
								if (play != this.playCount)
								{
									return;
								}
								if (playEntry != null)
								{
									link = playEntry.Link;
									this.SetToken(playEntry.Token);
								}
								else
								{
									// When the token attempt returns nothing, the method retries
									// without a token using a new cancellation source. A
									// successful result's token replaces the stored one.
									if (this.playCancellation != null)
									{
										this.playCancellation.Dispose();
										this.playCancellation = null;
									}
									this.playCancellation = new CancellationTokenSource();
									playEntry = await PlayEntryResolver.ResolveAsync(ConnectMode.Live, this.GetPortalUrl(), entry.Url, entry.Id, null, this.playCancellation.Token);
									if (play != this.playCount)
									{
										return;
									}
									if (playEntry != null)
									{
										link = playEntry.Link;
										this.SetToken(playEntry.Token);
									}
								}
							}
							else
							{
								// Recomputed for every entry that reaches this branch: true for a
								// non-HTTP URL or a redirected one. Only VOD entries use it.
								useTmpLink = !entry.Url.IsHttp() | isRedirected;
								if (entry.UrlType == ConnectMode.Vod & useTmpLink)
								{
									// Same token-then-no-token retry as for live entries, but it
									// keeps the existing cancellation source.
									playEntry = await PlayEntryResolver.ResolveAsync(ConnectMode.Vod, this.GetPortalUrl(), entry.Url, entry.Id, this.GetToken(), this.playCancellation.Token);
									if (play != this.playCount)
									{
										return;
									}
									if (playEntry != null)
									{
										link = playEntry.Link;
										this.SetToken(playEntry.Token);
									}
									else
									{
										playEntry = await PlayEntryResolver.ResolveAsync(ConnectMode.Vod, this.GetPortalUrl(), entry.Url, entry.Id, null, this.playCancellation.Token);
										if (play != this.playCount)
										{
											return;
										}
										if (playEntry != null)
										{
											link = playEntry.Link;
											this.SetToken(playEntry.Token);
										}
									}
								}
								else
								{
									// Otherwise the link is the text from the first space onward,
									// trimmed. The URL "a b" has a space at index 1, giving " b"
									// and then "b".
									int spaceIndex = entry.Url.IndexOf(' ');
									if (spaceIndex != -1)
									{
										link = entry.Url.UnsafeSubstring(spaceIndex, entry.Url.Length - spaceIndex).SafeTrim();
									}
									else
									{
										link = entry.Url.SafeTrim();
									}
								}
							}
						}
						// Guide state and playback are reset even when no link was found.
						this.currentEpgItem = null;
						if (this.EpgListItems != null)
						{
							this.EpgListItems.Clear();
						}
						this.mpvPlayer.Stop();
						// With an empty link nothing loads and no notification is shown.
						if (!link.IsNullOrEmpty())
						{
							this.SetCurrentUrl(link);
							// Commas and spaces are trimmed from both ends. Empty header, referrer
							// or user-agent settings are not sent, so the player keeps any value
							// it already has.
							string headerFields = MainWindow2.AppSettings.Instance.HeaderFields.SafeTrim(',', ' ');
							if (headerFields.Any())
							{
								this.mpvPlayer.HeaderFields = headerFields;
							}
							string referrer = MainWindow2.AppSettings.Instance.Referrer.SafeTrim();
							if (referrer.Any())
							{
								this.mpvPlayer.Referrer = referrer;
							}
							string userAgent = MainWindow2.AppSettings.Instance.PlayerUserAgent.SafeTrim();
							// An empty user agent is replaced by a default, and the default is
							// written back to the settings.
							if (userAgent.IsNullOrEmpty())
							{
								userAgent = StringResolver.Lookup(-465980841);
								MainWindow2.AppSettings.Instance.PlayerUserAgent = userAgent;
							}
							this.mpvPlayer.SetUserAgent(userAgent);
							// Timeout, volume and picture values are pushed just before Load, so
							// the new stream uses current slider and setting values.
							this.mpvPlayer.NetworkTimeout = (long)MainWindow2.AppSettings.Instance.NetworkTimeout;
							this.mpvPlayer.Volume = (int)this.VolumePlayer;
							this.mpvPlayer.Contrast = (long)this.contrastSlider.Value;
							this.mpvPlayer.Brightness = (long)this.brightnessSlider.Value;
							this.mpvPlayer.Saturation = (long)this.saturationSlider.Value;
							this.mpvPlayer.Hue = (long)this.hueSlider.Value;
							this.SetRepeat(MainWindow2.AppSettings.Instance.Repeat);
							this.mpvPlayer.Load(link, entry.Title, true);
							this.mpvPlayer.Resume();
							if (this.IsLogoEnabled())
							{
								this.logoImage.Visibility = Visibility.Visible;
								Image image = this.logoImage;
								// The logo loads after playback has started. One image source is
								// then shared by the page, the info overlay and the mini info bar.
								BitmapImage bitmap = await LogoLoader.LoadAsync(entry.LogoUrl, this.playCancellation.Token);
								if (play != this.playCount)
								{
									return;
								}
								ImageSource imageSource = bitmap;
								image.Source = imageSource;
								this.infoOverlay.LogoImage.Source = this.logoImage.Source;
								this.infoOverlay.LogoImage.Visibility = Visibility.Visible;
								this.miniInfoBar.LogoImage.Source = this.logoImage.Source;
								this.miniInfoBar.LogoImage.Visibility = Visibility.Visible;
							}
							this.titleText.Text = entry.Title;
							this.NotificationMessage = StringResolver.Lookup(-465980871) + entry.Title;
							this.MediaLoadedVisibility = Visibility.Visible;
							// Live entries with a guide from the resolver pick the programme that
							// matches the current Unix time, falling back to the first item. Live
							// entries on connection type 'X' without that guide fetch listings
							// instead. Non-live entries with an id get a single item built from
							// the title and description.
							if (entry.UrlType == ConnectMode.Live)
							{
								if (playEntry != null && playEntry.Epg != null && playEntry.Epg.Count > 0)
								{
									// The filter holds the timestamp that the predicate compares
									// each guide item against.
									CurrentProgramFilter epgFilter = new CurrentProgramFilter();
									epgFilter.timestamp = StringExtensions.CurrentUnixTimestamp();
									this.currentEpgItem = playEntry.EpgFirstOrDefault(new Func<MagEpgItem, bool>(epgFilter.IsCurrentProgram));
									if (this.currentEpgItem == null)
									{
										this.currentEpgItem = playEntry.Epg[0];
									}
									this.EpgListItems = new ObservableCollection<MagEpgItem>(playEntry.Epg);
								}
								else if (this.connectionType == 'X')
								{
									List<XtreamEpgListings> epgListings = await ConnectApi.GetEpgListingsAsync(this.GetAccount(), this.GetUserName(), this.GetPassword(), this.GetServerUrl(), entry.Id, this.playCancellation.Token);
									if (play != this.playCount)
									{
										return;
									}
									if (epgListings != null)
									{
										this.EpgListItems = new ObservableCollection<MagEpgItem>();
										// AddEpgItem appends each listing. The first item then
										// becomes current, without any time check.
										epgListings.ForEachEnumerable(new Action<XtreamEpgListings>(this.AddEpgItem), this.playCancellation.Token);
										if (this.EpgListItems != null && this.EpgListItems.Count > 0)
										{
											this.currentEpgItem = this.EpgListItems[0];
										}
									}
								}
							}
							else if (entry.Id.Any())
							{
								this.currentEpgItem = new MagEpgItem
								{
									name = entry.Title,
									descr = entry.Description
								};
								this.EpgListItems = new ObservableCollection<MagEpgItem>(new MagEpgItem[]
								{
									this.currentEpgItem
								});
							}
						}
						// Reached only when this play's awaits have all completed, so its source
						// is released here.
						if (this.playCancellation != null)
						{
							this.playCancellation.Dispose();
							this.playCancellation = null;
						}
					}
				}
				catch (Exception ex)
				{
					// Messages over 70 characters have the first space within their first 70
					// characters replaced by a looked-up string. A 100-character message with its
					// first space at 12 keeps characters 0–11, then the inserted string, then
					// characters 13–99.
					string message = ex.Message.SafeTrim();
					if (message.Length > 70)
					{
						string truncated = message.UnsafeSubstring(0, 70);
						int spaceIndex2 = truncated.IndexOf(' ');
						if (spaceIndex2 != -1)
						{
							message = message.UnsafeSubstring(0, spaceIndex2) + StringResolver.Lookup(-465980233) + message.UnsafeSubstring(spaceIndex2 + 1, message.Length - (spaceIndex2 + 1));
						}
					}
					this.NotificationMessage = message;
				}
			}
			finally
			{
				// Runs even when resolution throws, so the loading state is always cleared, unless
				// a newer play is loading.
				if (play == this.playCount)
				{
					this.SetLoadingState(false);
				}
			}
		}

		private sealed class TextCapture
		{
			public string Text;
		}

		/// <summary>
		/// Runs as a callback that fills the page's entry list through host.matcher.page. The items
		/// must be a List&lt;M3UEntry&gt;, or the cast throws.
		/// </summary>
		private sealed class EntryListAdder
		{
			public IList items;

			public PlaylistLoadContext host;

			internal void AddEntriesAndHideLoader()
			{
				// Replaces the entries using the page's load cancellation token, then disables
				// loading more and hides the indicator.
				this.host.matcher.page.playlistEntries.ReplaceAll((List<M3UEntry>)this.items, this.host.matcher.page.loadCancellation.Token);
				this.host.matcher.page.loadMoreButton.IsEnabled = false;
				this.host.matcher.page.loadingIndicator.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Replaces the playlist only when the category has entries. It always clears the arcs flag
		/// and closes the overlay.
		/// </summary>
		private sealed class CategoryEntriesRefresher
		{
			public CategoryData categoryData;

			public StopHandler viewHost;

			internal void RefreshEntries()
			{
				if (this.categoryData != null && this.categoryData.GetEntries() != null && this.categoryData.GetEntries().Count > 0)
				{
					// The logo column follows the logo setting each time the entries are
					// refreshed.
					this.viewHost.page.logoColumn.Visibility = !this.viewHost.page.IsLogoEnabled() ? Visibility.Collapsed : Visibility.Visible;
					this.viewHost.page.playlistItems.ReplaceAll(this.categoryData.GetEntries(), this.viewHost.page.loadCancellation.Token);
				}
				this.viewHost.arcsHost.IsArcsActive = false;
				this.viewHost.page.CloseOverlay();
				// The video is resized only while the playlist panel is hidden.
				if (this.viewHost.page.playlistPanel.Visibility != Visibility.Visible)
				{
					this.viewHost.page.UpdateVideoSize();
				}
			}
		}

		/// <summary>
		/// Holds the chosen subtitle header for menu callbacks.
		/// </summary>
		private sealed class SubtitleTrackSelector
		{
			public string header;

			public PlayerPage page;

			/// <summary>
			/// Checks the menu item whose header string equals the chosen one and unchecks the
			/// rest. Items that are not MenuItems are ignored, and a header that is not a string
			/// makes the cast throw.
			/// </summary>
			internal void MarkChecked(object item)
			{
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null)
				{
					menuItem.IsChecked = (string)menuItem.Header == this.header;
				}
			}

			/// <summary>
			/// Passes the header text directly as the player's subtitle track.
			/// </summary>
			internal void ApplySubtitleTrack()
			{
				this.page.mpvPlayer.SubtitleTrack = this.header;
			}
		}

		/// <summary>
		/// Carries a track's index, label and page into a callback.
		/// </summary>
		private sealed class TrackSelection
		{
			public int Index;

			public string Label;

			public PlayerPage Page;
		}
	}
}
