/*
 * Handles the player page's keyboard shortcuts and the small helpers that fill menus, load
 * subtitles and fetch category or series data. KeyDownStateMachine turns each key press into a
 * player or page action. For the plain A key it may await an account info request and then resume
 * to show a notification. ConnectStateMachine and StopHandler.StopAsync follow the same order:
 * they fetch data by playlist type ('X' or the portal type), run the UI update on the dispatcher
 * at Send priority, and cancel and clear loadCancellation. They then either continue with
 * ConnectAsync or cancel and clear connectCancellation. Several small classes hold captured values
 * for menu, combo box and predicate callbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.M3U.Xtream.Entities;

namespace App.Player
{
	public sealed partial class PlayerPage : Page, INotifyPropertyChanged, IComponentConnector
	{
		private sealed partial class ConnectionScope
		{
			internal sealed partial class ConnectStateMachine : IAsyncStateMachine
			{
				/// <summary>
				/// Resumes the connect sequence from its saved state. State 0 or 1 means a category
				/// fetch is pending, 2 means the dispatcher search is pending and 3 means
				/// ConnectAsync is pending; any other value starts fresh. Each await that does not
				/// complete at once stores its awaiter, sets state and returns, and the next call
				/// picks up there.
				/// </summary>
				void IAsyncStateMachine.MoveNext()
				{
					int num = state;
					try
					{
						ConnectStateMachine stateMachine = this;
						if (num != 3)
						{
							TaskAwaiter awaiter2;
							if (num != 2)
							{
								TaskAwaiter<CategoryData> awaiter;
								if (num != 0 && num != 1)
								{
									// A new request context is made on each fresh start and
									// carries the fetched category data into RunSearchAsync.
									requestContext = new ConnectRequestContext();
									requestContext.Page = scope;
									// Playlist type 'X' fetches by server URL, user name, password
									// and user agent; any other type fetches by portal URL and MAC
									// address. Both read loadCancellation.Token without a null
									// check, so it must be set before the sequence starts.
									if (scope.owner.playlistType == 'X')
									{
										firstTarget = requestContext;
										awaiter = ConnectApi.GetCategoryAsync(scope.owner.GetServerUrl(), scope.owner.GetUserName(), scope.owner.GetPassword(), scope.owner.GetUserAgent(), scope.sourceName, scope.owner.loadCancellation.Token).GetAwaiter();
										num = 0;
									}
									else
									{
										secondTarget = requestContext;
										awaiter = PlayEntryResolver.GetCategoryAsync(scope.sourceName, scope.owner.GetPortalUrl(), scope.owner.GetMacAddress(), scope.owner.loadCancellation.Token).GetAwaiter();
										num = 1;
									}
									if (!awaiter.IsCompleted)
									{
										state = num;
										// Both fetch states share firstAwaiter, since both await a
										// TaskAwaiter<CategoryData>; the saved state, 0 or 1,
										// tells the resume path which target receives the result.
										firstAwaiter = awaiter;
										builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
										return;
									}
								}
								else
								{
									// On resume num still holds 0 or 1, and state is set to -1
									// while the method runs.
									awaiter = firstAwaiter;
									firstAwaiter = default(TaskAwaiter<CategoryData>);
									state = -1;
								}
								CategoryData result = awaiter.GetResult();
								// The result goes to whichever target was captured for the path
								// taken; both point to the same request context, and the fields
								// are cleared afterwards to drop the references.
								if (num == 0)
								{
									firstResult = result;
									firstTarget.Result = firstResult;
									firstTarget = null;
									firstResult = null;
								}
								else
								{
									secondResult = result;
									secondTarget.Result = secondResult;
									secondTarget = null;
									secondResult = null;
								}
								// The search runs on the UI dispatcher at Send priority, the
								// highest, and the cancellation steps below run only once the
								// awaited dispatcher call completes.
								awaiter2 = UiDispatcher.InvokeAsync(new Func<Task>(requestContext.RunSearchAsync), DispatcherPriority.Send).GetAwaiter();
								if (!awaiter2.IsCompleted)
								{
									state = 2;
									pendingAwaiter = awaiter2;
									builder.AwaitUnsafeOnCompleted(ref awaiter2, ref stateMachine);
									return;
								}
							}
							else
							{
								awaiter2 = pendingAwaiter;
								pendingAwaiter = default(TaskAwaiter);
								state = -1;
							}
							awaiter2.GetResult();
							// An un-cancelled load token is cancelled and cleared once loading is
							// done; a token that was already cancelled is left in place.
							if (scope.owner.loadCancellation != null && !scope.owner.loadCancellation.IsCancellationRequested)
							{
								scope.owner.loadCancellation.Cancel();
								scope.owner.loadCancellation = null;
							}
							// When a connect is pending, ConnectAsync runs in Category mode with
							// connectCancellation.Token, read without a null check; otherwise the
							// connect token is cancelled and cleared.
							if (scope.owner.IsConnectPending())
							{
								TaskAwaiter awaiter3 = scope.owner.ConnectAsync(ConnectMode.Category, scope.owner.connectCancellation.Token).GetAwaiter();
								if (!awaiter3.IsCompleted)
								{
									state = 3;
									pendingAwaiter = awaiter3;
									builder.AwaitUnsafeOnCompleted(ref awaiter3, ref stateMachine);
									return;
								}
								awaiter3.GetResult();
							}
							else if (scope.owner.connectCancellation != null)
							{
								scope.owner.connectCancellation.Cancel();
								scope.owner.connectCancellation = null;
							}
						}
						else
						{
							// State 3 resumes after ConnectAsync; GetResult rethrows any failure
							// of that call into the catch below.
							TaskAwaiter awaiter3 = pendingAwaiter;
							pendingAwaiter = default(TaskAwaiter);
							state = -1;
							awaiter3.GetResult();
						}
					}
					catch (Exception exception)
					{
						// Any exception ends the sequence with state -2 and is handed to the
						// builder instead of escaping MoveNext.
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
		/// Captures the selected value and the page so AddMenuItem can serve as a per-entry
		/// callback when filling subtitleTrackMenu.
		/// </summary>
		private sealed class MenuBuilder
		{
			public string selectedValue;

			public PlayerPage owner;

			/// <summary>
			/// Entries whose key fails StringExtensions.Any are skipped, and the key becomes the
			/// header. The item is checked only when its value equals selectedValue by ordinal,
			/// case-sensitive comparison, and every added item shares OnSubtitleTrackClick.
			/// </summary>
			internal void AddMenuItem(KeyValuePair<string, string> entry)
			{
				if (!libmpv.Extensions.StringExtensions.Any(entry.Key))
				{
					return;
				}
				MenuItem menuItem = new MenuItem
				{
					Header = entry.Key
				};
				if (selectedValue == entry.Value)
				{
					menuItem.IsChecked = true;
				}
				menuItem.Click += owner.OnSubtitleTrackClick;
				owner.subtitleTrackMenu.Items.Add(menuItem);
			}
		}

		private sealed class ValueMatcher
		{
			public string key;

			public string expectedValue;

			public PlayerPage owner;

			/// <summary>
			/// Ordinal, case-sensitive comparison: "en" does not match "EN", and a null
			/// expectedValue matches only null.
			/// </summary>
			internal bool MatchesValue(string value)
			{
				return value == expectedValue;
			}
		}

		/// <summary>
		/// Loads a selected subtitle and applies it through the UI dispatcher; arcsHost and context
		/// must be set before LoadSubtitle runs.
		/// </summary>
		private sealed class SubtitleLoader
		{
			public ArcsHost arcsHost;

			public SubtitleContext context;

			internal void LoadSubtitle()
			{
				try
				{
					// Selection.Index 1 takes the label itself as the text, which is then tested
					// as a file path; any other index takes the text returned by
					// UpdateChecker.Download for the label.
					string text = ((context.Owner.Selection.Index == 1) ? context.Owner.Selection.Label : UpdateChecker.Download(context.Owner.Selection.Label));
					if (libmpv.Extensions.StringExtensions.Any(text))
					{
						SubtitleFile subtitleFile = new SubtitleFile();
						subtitleFile.loader = this;
						subtitleFile.path = null;
						if (context.Owner.Selection.Index != 1)
						{
							// Downloaded text is written into the application base directory under
							// a looked-up prefix plus the owner's name. File.WriteAllText replaces
							// an existing file of that name, so each download overwrites the last
							// one for the same name.
							subtitleFile.path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringResolver.Lookup(-465980582) + context.Owner.name);
							File.WriteAllText(subtitleFile.path, text);
						}
						else if (File.Exists(text))
						{
							// For index 1 the label is used as the path only if that file exists;
							// otherwise path stays null and nothing is applied.
							subtitleFile.path = text;
						}
						if (libmpv.Extensions.StringExtensions.Any(subtitleFile.path))
						{
							// Apply is queued on the dispatcher only when a path was set.
							UiDispatcher.Post(subtitleFile.Apply);
						}
					}
				}
				finally
				{
					// The reset always runs, even when nothing was loaded, no path was found or
					// the download or the write threw, so the busy flag is always cleared and the
					// load always completes.
					UiDispatcher.Post(ResetArcs);
				}
			}

			/// <summary>
			/// Clears the host's IsArcsActive flag and closes the overlay through the selection's
			/// page.
			/// </summary>
			internal void ResetArcs()
			{
				arcsHost.IsArcsActive = false;
				context.Owner.Selection.Page.CloseOverlay();
			}
		}

		/// <summary>
		/// Holds the state of the page's asynchronous key handler. State 0 resumes after the
		/// account info request, any other value runs the key switch, and -2 marks completion;
		/// sender and args are the event data.
		/// </summary>
		private sealed class KeyDownStateMachine : IAsyncStateMachine
		{
			public int state;

			public AsyncVoidMethodBuilder builder;

			public object sender;

			public KeyEventArgs args;

			public PlayerPage page;

			private bool isControlDown;

			private MagUserInfo userInfo;

			private MagUserInfo pendingUserInfo;

			/// <summary>
			/// Receives the numeric value parsed from exp_date.
			/// </summary>
			private long expiryTimestamp;

			private string expiryMessage;

			private string expiryMessageAlt;

			private ErrorContext errorContext;

			/// <summary>
			/// Holds the account info awaiter while state is 0.
			/// </summary>
			private TaskAwaiter<MagUserInfo> userInfoAwaiter;

			void IAsyncStateMachine.MoveNext()
			{
				int num = state;
				try
				{
					TaskAwaiter<MagUserInfo> awaiter = default(TaskAwaiter<MagUserInfo>);
					bool hasUserInfoRequest = false;
					// Resuming with state 0 skips focus handling and the key switch and goes
					// straight to the result handling below.
					if (num == 0)
					{
						awaiter = userInfoAwaiter;
						userInfoAwaiter = default(TaskAwaiter<MagUserInfo>);
						state = -1;
						hasUserInfoRequest = true;
					}
					else if (!(args.OriginalSource is TextBox))
					{
						// Keys from a TextBox are left unhandled so typing is not taken as
						// shortcuts; otherwise the page becomes a focus scope and takes logical
						// focus itself.
						FocusManager.SetIsFocusScope(page, value: true);
						FocusManager.SetFocusedElement(page, page);
						// The test is for Control alone, so Ctrl+Shift+A does not equal
						// ModifierKeys.Control and goes to the plain-key switch.
						isControlDown = Keyboard.Modifiers == ModifierKeys.Control;
						if (isControlDown)
						{
							switch (args.Key)
							{
							// Each Ctrl shortcut marks the event handled even when its action is
							// skipped, which stops the routed event from reaching further
							// handlers. Ctrl+A runs the video track action only while
							// videoTrackMenu is enabled.
							case Key.A:
								if (page.videoTrackMenu.IsEnabled)
								{
									page.OnVideoTrackClick(null, new RoutedEventArgs());
								}
								args.Handled = true;
								break;
							case Key.B:
								page.OnRestartStreamClick(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.O:
								page.OnStartRecordingClick(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.U:
								page.OnSecondaryActionClick(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.S:
								page.OnSettingsClick(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.K:
								page.OnRetryStreamClick(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.D:
								page.OnDetailsClick(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							// Subtitle font size steps by one within 0 to 100, only while media is
							// loaded and a subtitle is added; at 100, Ctrl+Add changes nothing but
							// is still handled.
							case Key.Add:
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub && page.mpvPlayer.SubFontSize < 100)
								{
									page.mpvPlayer.SubFontSize++;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465980918), page.mpvPlayer.SubFontSize);
								}
								args.Handled = true;
								break;
							case Key.Subtract:
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub && page.mpvPlayer.SubFontSize > 0)
								{
									page.mpvPlayer.SubFontSize--;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465980918), page.mpvPlayer.SubFontSize);
								}
								args.Handled = true;
								break;
							// Ctrl+Up lowers SubPos and Ctrl+Down raises it, each kept within 0 to
							// 100; from 0, Ctrl+Up leaves it at 0.
							case Key.Up:
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub && page.mpvPlayer.SubPos > 0)
								{
									page.mpvPlayer.SubPos--;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465980908), page.mpvPlayer.SubPos);
								}
								args.Handled = true;
								break;
							case Key.Down:
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub && page.mpvPlayer.SubPos < 100)
								{
									page.mpvPlayer.SubPos++;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465980908), page.mpvPlayer.SubPos);
								}
								args.Handled = true;
								break;
							}
						}
						else
						{
							switch (args.Key)
							{
							case Key.A:
								// The loading flag keeps a second A press from starting another
								// request while one is in flight; that press is still handled.
								if (page.IsUserInfoLoading())
								{
									args.Handled = true;
									break;
								}
								page.SetUserInfoLoading(true);
								if (libmpv.Extensions.StringExtensions.Any(page.GetAccountUrl()))
								{
									// With an account URL the info is fetched with no cancellation
									// token. If the task is still running, the awaiter is saved,
									// state becomes 0 and the handler returns, to be resumed
									// later.
									awaiter = PlaylistLoader.GetUserInfoAsync(page.GetAccountUrl(), default).GetAwaiter();
									if (!awaiter.IsCompleted)
									{
										state = 0;
										userInfoAwaiter = awaiter;
										KeyDownStateMachine stateMachine = this;
										builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
										return;
									}
									hasUserInfoRequest = true;
								}
								else
								{
									// Without an account URL only cached info with an expiry is
									// shown: the four-value message when accountPanel is not
									// visible, the expiry alone when it is.
									if (page.GetUserInfo() != null && libmpv.Extensions.StringExtensions.Any(page.GetUserInfo().exp_date))
									{
										expiryMessageAlt = ((page.accountPanel.Visibility != Visibility.Visible) ? string.Format(StringResolver.Lookup(-465973823), page.GetUserInfo().status, page.GetUserInfo().exp_date, page.GetUserInfo().max_connections, page.GetUserInfo().active_cons) : string.Format(StringResolver.Lookup(-465973871), page.GetUserInfo().exp_date));
										page.NotificationMessage = expiryMessageAlt;
										expiryMessageAlt = null;
									}
									page.SetUserInfoLoading(false);
									args.Handled = true;
								}
								break;
							case Key.Add:
								// Each step is 5, and the volume stays within 0 and 100.
								if (page.VolumePlayer <= 100.0)
								{
									// Example: at 97 the sum 102 is clamped to 100; at exactly 100
									// the check passes and min(100, 105) keeps 100.
									page.VolumePlayer = Math.Min(100.0, page.VolumePlayer + 5.0);
								}
								args.Handled = true;
								break;
							case Key.Subtract:
								if (page.VolumePlayer >= 0.0)
								{
									// Example: at 3 the difference -2 is clamped to 0.
									page.VolumePlayer = Math.Max(0.0, page.VolumePlayer - 5.0);
								}
								args.Handled = true;
								break;
							case Key.S:
								// S toggles full screen unless mouseState is 2 and then always
								// stops playback; Escape below toggles the same way without
								// stopping.
								if (page.mouseState != 2)
								{
									page.ToggleFullScreen();
								}
								page.mpvPlayer.Stop();
								args.Handled = true;
								break;
							case Key.F:
								page.ToggleFullScreen();
								args.Handled = true;
								break;
							case Key.M:
								// M and P pass the original sender on to their page handlers.
								page.OnHideStoryboardCompleted(sender, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.P:
								page.OnPlayPauseClick(sender, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.L:
								page.ToggleLoop();
								args.Handled = true;
								break;
							case Key.R:
								// Contrast, brightness, saturation and hue are reset to 0 in both
								// the player and AppSettings, whether or not media is loaded.
								if (page.mpvPlayer != null)
								{
									page.mpvPlayer.Contrast = 0L;
									MainWindow2.AppSettings.Instance.Contrast = 0.0;
									page.mpvPlayer.Brightness = 0L;
									MainWindow2.AppSettings.Instance.Brightness = 0.0;
									page.mpvPlayer.Saturation = 0L;
									MainWindow2.AppSettings.Instance.Saturation = 0.0;
									page.mpvPlayer.Hue = 0L;
									MainWindow2.AppSettings.Instance.Hue = 0.0;
									page.NotificationMessage = StringResolver.Lookup(-465973894);
								}
								args.Handled = true;
								break;
							case Key.D1:
								// Keys 1 to 6 step contrast, brightness and saturation up or down
								// by one while media is loaded; the new player value is copied
								// into AppSettings, and the message shows the settings value.
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.Contrast++;
									MainWindow2.AppSettings.Instance.Contrast = page.mpvPlayer.Contrast;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465973948), MainWindow2.AppSettings.Instance.Contrast);
								}
								args.Handled = true;
								break;
							case Key.D2:
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.Contrast--;
									MainWindow2.AppSettings.Instance.Contrast = page.mpvPlayer.Contrast;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465973948), MainWindow2.AppSettings.Instance.Contrast);
								}
								args.Handled = true;
								break;
							case Key.D3:
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.Brightness++;
									MainWindow2.AppSettings.Instance.Brightness = page.mpvPlayer.Brightness;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465973978), MainWindow2.AppSettings.Instance.Brightness);
								}
								args.Handled = true;
								break;
							case Key.D4:
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.Brightness--;
									MainWindow2.AppSettings.Instance.Brightness = page.mpvPlayer.Brightness;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465973978), MainWindow2.AppSettings.Instance.Brightness);
								}
								args.Handled = true;
								break;
							case Key.D5:
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.Saturation++;
									MainWindow2.AppSettings.Instance.Saturation = page.mpvPlayer.Saturation;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465974010), MainWindow2.AppSettings.Instance.Saturation);
								}
								args.Handled = true;
								break;
							case Key.D6:
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.Saturation--;
									MainWindow2.AppSettings.Instance.Saturation = page.mpvPlayer.Saturation;
									page.NotificationMessage = string.Format(StringResolver.Lookup(-465974010), MainWindow2.AppSettings.Instance.Saturation);
								}
								args.Handled = true;
								break;
							case Key.I:
								if (page.mpvPlayer.IsMediaLoaded)
								{
									page.mpvPlayer.ShowInfo();
								}
								args.Handled = true;
								break;
							case Key.Right:
								page.CollapseSidePanel(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.Left:
								page.HidePlaylist(null, new RoutedEventArgs());
								args.Handled = true;
								break;
							case Key.T:
								// The busy flag blocks a second T press while a snapshot is being
								// taken.
								if (!page.IsSnapshotBusy() && page.mpvPlayer.IsMediaLoaded)
								{
									page.SetSnapshotBusy(busy: true);
									try
									{
										// An empty snapshot folder is replaced by a path under the
										// user's Personal folder and stored in AppSettings, so
										// later snapshots reuse it.
										if (MainWindow2.AppSettings.Instance.SnapshotsLocation.IsNullOrEmpty())
										{
											MainWindow2.AppSettings.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StringResolver.Lookup(-465992302), StringResolver.Lookup(-465992577));
										}
										// The file path is built from the folder and two looked-up
										// parts by PathExtensions.CreateTimestampedFilePath.
										page.mpvPlayer.TakeSnapshot(PathExtensions.CreateTimestampedFilePath(MainWindow2.AppSettings.Instance.SnapshotsLocation, StringResolver.Lookup(-465974042), StringResolver.Lookup(-465974025)));
										page.NotificationMessage = StringResolver.Lookup(-465974067);
									}
									catch (Exception exception)
									{
										// A failure is posted to the dispatcher as an ErrorContext
										// so it is shown rather than ending the handler; the
										// finally clears the busy flag when the handler entered
										// with a state below 0.
										errorContext = new ErrorContext();
										errorContext.Page = page;
										errorContext.Error = exception;
										UiDispatcher.Post(errorContext.ShowError);
									}
									finally
									{
										if (num < 0)
										{
											page.SetSnapshotBusy(busy: false);
										}
									}
								}
								args.Handled = true;
								break;
							case Key.Oem2:
								// Subtitle timing keys act only while media is loaded and a
								// subtitle is added; this one sets SubDelay back to 0.
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub)
								{
									page.mpvPlayer.SubDelay = 0.0;
									page.NotificationMessage = StringResolver.Lookup(-465974051);
								}
								args.Handled = true;
								break;
							// With Control, OemPeriod adds 0.1 to SubDelay, shown in invariant
							// culture so the decimal separator is a dot; without it, SubSeek is
							// set to 1. OemComma mirrors this with -0.1 and -1.
							case Key.OemPeriod:
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub)
								{
									if (Keyboard.Modifiers == ModifierKeys.Control)
									{
										page.mpvPlayer.SubDelay += 0.1;
										page.NotificationMessage = string.Format(StringResolver.Lookup(-465974091), page.mpvPlayer.SubDelay.ToString(CultureInfo.InvariantCulture));
									}
									else
									{
										page.mpvPlayer.SubSeek = 1;
										page.NotificationMessage = StringResolver.Lookup(-465974121);
									}
								}
								args.Handled = true;
								break;
							case Key.OemComma:
								if (page.mpvPlayer.IsMediaLoaded && page.mpvPlayer.IsAddedSub)
								{
									if (Keyboard.Modifiers == ModifierKeys.Control)
									{
										page.mpvPlayer.SubDelay -= 0.1;
										page.NotificationMessage = string.Format(StringResolver.Lookup(-465974091), page.mpvPlayer.SubDelay.ToString(CultureInfo.InvariantCulture));
									}
									else
									{
										page.mpvPlayer.SubSeek = -1;
										page.NotificationMessage = StringResolver.Lookup(-465974147);
									}
								}
								args.Handled = true;
								break;
							case Key.Escape:
								if (page.mouseState != 2)
								{
									page.ToggleFullScreen();
								}
								args.Handled = true;
								break;
							case Key.Space:
								// Space calls SyncPosition with the original sender.
								page.SyncPosition(sender, new RoutedEventArgs());
								args.Handled = true;
								break;
							}
						}
					}
					// Reached after a fetched result, whether the request completed at once or
					// resumed from state 0.
					if (hasUserInfoRequest)
					{
						// The request gives null, not an exception, on a network error or timeout,
						// so the cached info is shown and the loading flag is cleared below.
						MagUserInfo result = awaiter.GetResult();
						pendingUserInfo = result;
						userInfo = pendingUserInfo;
						pendingUserInfo = null;
						// A numeric exp_date is read as a Unix timestamp and replaced by the text
						// from UnixTimestampToString, a non-numeric one is kept, and an empty one
						// becomes a looked-up string. Fresh info always uses the four-value
						// message.
						if (userInfo != null)
						{
							if (libmpv.Extensions.StringExtensions.Any(userInfo.exp_date))
							{
								if (long.TryParse(userInfo.exp_date, out expiryTimestamp))
								{
									userInfo.exp_date = libmpv.Extensions.StringExtensions.UnixTimestampToString(expiryTimestamp);
								}
							}
							else
							{
								userInfo.exp_date = StringResolver.Lookup(-465973769);
							}
							page.NotificationMessage = string.Format(StringResolver.Lookup(-465973823), userInfo.status, userInfo.exp_date, userInfo.max_connections, userInfo.active_cons);
						}
						else if (page.GetUserInfo() != null && libmpv.Extensions.StringExtensions.Any(page.GetUserInfo().exp_date))
						{
							// When the request yields null, cached info is shown as in the no-URL
							// path, with the message chosen by accountPanel visibility.
							expiryMessage = ((page.accountPanel.Visibility != Visibility.Visible) ? string.Format(StringResolver.Lookup(-465973823), page.GetUserInfo().status, page.GetUserInfo().exp_date, page.GetUserInfo().max_connections, page.GetUserInfo().active_cons) : string.Format(StringResolver.Lookup(-465973871), page.GetUserInfo().exp_date));
							page.NotificationMessage = expiryMessage;
							expiryMessage = null;
						}
						// userInfo is dropped and the loading flag cleared so the next A press can
						// start a new request.
						userInfo = null;
						page.SetUserInfoLoading(false);
						args.Handled = true;
					}
				}
				catch (Exception exception2)
				{
					// The exception goes to AsyncVoidMethodBuilder.SetException, which raises it
					// on the captured synchronization context, since an async void handler has no
					// caller to receive it.
					state = -2;
					builder.SetException(exception2);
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

		private sealed class GenreHolder
		{
			public MagGenre genre;

			public PlayerPage page;
		}

		private sealed class SeriesItemBuilder
		{
			public XtreamSeries series;

			public PlayerPage page;

			/// <summary>
			/// Adds one series to seriesList as a focusable item: the name is shown, the series id
			/// is stored as text in Tag, and PreviewMouseDown goes to OnSeriesItemMouseDown.
			/// </summary>
			internal void AddSeriesItem()
			{
				ComboBoxItem comboBoxItem = new ComboBoxItem
				{
					Content = series.name,
					Tag = series.series_id.ToString(),
					Focusable = true
				};
				comboBoxItem.PreviewMouseDown += page.OnSeriesItemMouseDown;
				page.seriesList.Items.Add(comboBoxItem);
			}
		}

		private sealed class TrackMatcher
		{
			public string key;

			public string expectedName;

			public int index;

			public PlayerPage page;

			internal bool MatchesName(string name)
			{
				// Ordinal, case-sensitive name equality.
				return name == expectedName;
			}
		}

		/// <summary>
		/// Captures the stream id, page and arcs host, both for stopping a load and for loading a
		/// series.
		/// </summary>
		private sealed class StopHandler
		{
			public ArcsHost arcsHost;

			public string streamId;

			public PlayerPage page;

			/// <summary>
			/// Cancels the load and connect tokens when present and not already cancelled, but
			/// leaves both fields set; then queues StopPlayback on the UI dispatcher without
			/// awaiting it.
			/// </summary>
			internal void OnStopClicked(object sender, RoutedEventArgs e)
			{
				if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
				{
					page.loadCancellation.Cancel();
				}
				if (page.connectCancellation != null && !page.connectCancellation.IsCancellationRequested)
				{
					page.connectCancellation.Cancel();
				}
				UiDispatcher.InvokeAsync(StopPlayback);
			}

			internal void StopPlayback()
			{
				// Clears IsArcsActive and closes the page overlay.
				arcsHost.IsArcsActive = false;
				page.CloseOverlay();
			}

			/// <summary>
			/// Follows the category connect sequence for the series with streamId: fetch by
			/// playlist type, then RefreshEntries awaited on the dispatcher at Send priority. The
			/// load token is then cancelled and cleared, and a pending connect continues in Series
			/// mode or its token is cancelled and cleared.
			/// </summary>
			internal async Task StopAsync()
			{
				// The refresher carries the fetched data and this handler into RefreshEntries.
				CategoryEntriesRefresher stopContext = new CategoryEntriesRefresher();
				stopContext.viewHost = this;
				if (page.playlistType == 'X')
				{
					// loadCancellation.Token is read without a null check, so the load token must
					// be set before StopAsync starts.
					stopContext.categoryData = await ConnectApi.GetSeriesAsync(page.GetServerUrl(), page.GetUserName(), page.GetPassword(), page.GetUserAgent(), streamId, page.loadCancellation.Token);
				}
				else
				{
					stopContext.categoryData = await PlayEntryResolver.GetSeriesAsync(streamId, page.GetPortalUrl(), page.GetMacAddress(), page.loadCancellation.Token);
				}
				await UiDispatcher.InvokeAsync(stopContext.RefreshEntries, DispatcherPriority.Send);
				if (page.loadCancellation != null && !page.loadCancellation.IsCancellationRequested)
				{
					page.loadCancellation.Cancel();
					page.loadCancellation = null;
				}
				if (page.IsConnectPending())
				{
					// connectCancellation.Token is read directly too, so it must be set whenever
					// IsConnectPending returns true.
					await page.ConnectAsync(ConnectMode.Series, page.connectCancellation.Token);
				}
				else if (page.connectCancellation != null)
				{
					page.connectCancellation.Cancel();
					page.connectCancellation = null;
				}
			}
		}

		private sealed class AudioTrackHandler
		{
			public string trackName;

			public PlayerPage page;

			/// <summary>
			/// Checks only the menu item whose header equals trackName and unchecks the rest,
			/// skipping items that are not MenuItem. The header is cast to string, so a non-string
			/// header throws InvalidCastException.
			/// </summary>
			internal void UpdateAudioTrackItem(object item)
			{
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null)
				{
					menuItem.IsChecked = (string)menuItem.Header == trackName;
				}
			}

			internal void ApplyAudioTrack()
			{
				// Selects the player's audio track by name.
				page.mpvPlayer.AudioTrack = trackName;
			}
		}
	}
}
