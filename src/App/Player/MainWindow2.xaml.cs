/*
 * Runs the main window of a WPF player: on construction it loads settings, restores the saved
 * size, maximized state and theme, and centres the window in the work area. After loading, it
 * checks the network on a pool thread, then either hides itself behind a status window or runs the
 * update check and shows the first page. Static helpers find the running main window through
 * Application.Current and forward to instance methods, so other pages can push or pop frames on
 * PageStack, swap ContentFrame's content, toggle the blur overlay and install a search handler.
 * SwitchWindowMode moves between normal, full-screen and mini-player layouts, keeping the normal
 * layout in savedWindow.
 */
using libmpv.Extensions;
using belreren.Classes;
using belreren.Config;
using belreren.Themes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace App.Player {
	
	/// <summary>
	/// Interaction logic for MainWindow2.xaml
	/// </summary>
	public sealed partial class MainWindow2 : Window
	{

		/// <summary>
		/// SwitchWindowMode treats a request for the mode already active as a request for Normal.
		/// </summary>
		public enum WindowMode
		{
			MiniPlayer = 0,
			FullScreen = 1,
			Normal = 2
		}

		/// <summary>
		/// Null while in Normal mode, set when entering FullScreen or MiniPlayer, and cleared on
		/// return. Left and Top are filled only for MiniPlayer and read only when leaving it.
		/// </summary>
		private WindowSnapshot savedWindow;

		/// <summary>
		/// True while the search results panel is expanded; the toggle button flips it, and
		/// ApplySearchResult always forces it back to false.
		/// </summary>
		private bool searchOpen;

		/// <summary>
		/// The handler last attached to SearchTextBox.TextChanged, kept so that ApplySearchResult
		/// can detach it before attaching the next page's handler.
		/// </summary>
		private TextChangedEventHandler searchTextChanged;

		private WindowMode windowMode = WindowMode.Normal;

		public MainWindow2(string[] args)
		{
			InitializeComponent();
			// The page push and pop effects are started without a target, so they carry the blur as
			// their own target.
			Storyboard.SetTarget((Storyboard)FindResource(StringResolver.Lookup(-465979301)), BackgroundBlur);
			Storyboard.SetTarget((Storyboard)FindResource(StringResolver.Lookup(-465979346)), BackgroundBlur);
			// Settings load before anything reads AppSettings.Instance; the field is static, so
			// static helpers and other pages share this instance.
			AppSettings = new SettingsMng();
			AppSettings.LoadConfig();
			base.Height = AppSettings.Instance.Height;
			base.Width = AppSettings.Instance.Width;
			if (AppSettings.Instance.IsMaximized)
			{
				base.WindowState = WindowState.Maximized;
			}
			// A theme name starting with 'D' keeps the theme already applied by the XAML; any
			// other name is applied only if Theme.FromName resolves it.
			if (AppSettings.Instance.Theme.FirstOrDefault() != 'D')
			{
				Theme theme = Theme.FromName(AppSettings.Instance.Theme);
				if (theme != null)
				{
					StyleManager.SetAppTheme(theme);
				}
			}
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			VersionText = string.Format(StringResolver.Lookup(-465979189), version.Major, version.Minor, version.Build, version.Revision);
			// The title set in XAML serves as the format string, so VersionText fills its
			// placeholder.
			base.Title = string.Format(base.Title, VersionText);
			Rect workArea = SystemParameters.WorkArea;
			// Example: a work area 1920 wide at Left 0 and a 1280-wide window give Left = (1920 -
			// 1280) / 2 + 0 = 320.
			base.Left = (workArea.Width - base.Width) / 2.0 + workArea.Left;
			base.Top = (workArea.Height - base.Height) / 2.0 + workArea.Top;
			base.Loaded += delegate
			{
				// The connectivity check runs off the UI thread, and every UI change is passed
				// back through UiDispatcher.
				Task.Run(async delegate
				{
					bool connected = await CheckConnectionAsync();
					if (!connected)
					{
						UiDispatcher.Post(delegate
						{
							// The window is collapsed, not closed, and a StatusWindow is shown in
							// its place.
							Visibility = Visibility.Collapsed;
							StatusWindow window = new StatusWindow(false);
							window.Show();
						});
					}
					else
					{
						// With a connection, any pending update is launched before a new check
						// runs, and the first MainPage is shown only after that check has been
						// awaited.
						await UiDispatcher.Invoke<Task>(async delegate
						{
							if (AppSettings.Instance.AutoUpdate)
							{
								UpdateChecker.LaunchUpdateIfPending();
								await UpdateChecker.CheckForUpdatesAsync();
							}
							ShowOverlayElement(new MainPage(true));
						}, DispatcherPriority.Send);
					}
				});
			};
		}

		/// <summary>
		/// Null until the first MainWindow2 constructor assigns it.
		/// </summary>
		public static SettingsMng AppSettings = null;

		private string VersionText { get; set; }

		/// <summary>
		/// Writes the current maximized flag, width and height to the settings before SaveConfig,
		/// then blocks the UI thread for 200 ms before closing goes on.
		/// </summary>
		private void MainWindow_OnClosing(object sender, CancelEventArgs e)
		{
			AppSettings.Instance.IsMaximized = (base.WindowState == WindowState.Maximized);
			AppSettings.Instance.Width = base.Width;
			AppSettings.Instance.Height = base.Height;
			AppSettings.SaveConfig();
			Thread.Sleep(200);
		}

		/// <summary>
		/// FindResource throws when the key is missing, so the null check only skips a resource
		/// that is not a Storyboard. Starting the storyboard on the element lets its targets
		/// resolve in that element's scope.
		/// </summary>
		private void ChangePageAnimation(string storyBoard, FrameworkElement element)
		{
			Storyboard storyboard = FindResource(storyBoard) as Storyboard;
			if (storyboard != null)
			{
				storyboard.Begin(element);
			}
		}

		private void CloseMenuOverlay_MouseUp(object sender, MouseButtonEventArgs e)
		{
			CloseSideMenu();
		}

		private void MenuToggleButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The overlay becomes visible first so that it can catch the click that calls
			// CloseSideMenu.
			CloseMenuOverlay.Visibility = Visibility.Visible;
			ChangePageAnimation(StringResolver.Lookup(-465979171), SidePanel);
			ChangePageAnimation(StringResolver.Lookup(-465979047), CloseMenuOverlay);
		}

		public static Task<bool> CheckConnectionAsync()
		{
			return Task.Run(() => Network.IsInternetAvailable());
		}

		private void CloseSideMenu()
		{
			ChangePageAnimation(StringResolver.Lookup(-465979230), SidePanel);
			ChangePageAnimation(StringResolver.Lookup(-465979080), CloseMenuOverlay);
			// The overlay is hidden as soon as its animation starts, so it stops taking clicks
			// straight away.
			CloseMenuOverlay.Visibility = Visibility.Hidden;
		}

		private void SearchPlaceholder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ChangePageAnimation(StringResolver.Lookup(-465979209), SearchBorder);
			ChangePageAnimation(StringResolver.Lookup(-465979047), SearchBorder);
			ChangePageAnimation(StringResolver.Lookup(-465979258), SearchPlaceholder);
			SearchTextBox.Focus();
		}

		/// <summary>
		/// After the collapse animations start, the text is cleared about 500 ms later on the UI
		/// thread. Clearing fires TextChanged, so the installed search handler also sees the empty
		/// text.
		/// </summary>
		private async void ExpandBack(object sender, RoutedEventArgs e)
		{
			ChangePageAnimation(StringResolver.Lookup(-465979095), SearchBorder);
			ChangePageAnimation(StringResolver.Lookup(-465979080), SearchBorder);
			ChangePageAnimation(StringResolver.Lookup(-465979122), SearchPlaceholder);
			await Task.Run(delegate
			{
				ClearSearchTextAfterFade();
			});
		}

		private void SearchToggleButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (searchOpen)
			{
				ChangePageAnimation(StringResolver.Lookup(-465979287), SearchPanel);
				// A clone is used so that each Completed handler belongs to one run and does not
				// pile up on the shared resource.
				Storyboard clone = ((Storyboard)FindResource(StringResolver.Lookup(-465979080))).Clone();
				clone.Completed += StoryBoardOnCompleted;
				clone.Begin(SearchResultsPanel);
				searchOpen = false;
			}
			else
			{
				double width;
				// The right margin leaves room for a single suggestion control. Example: a
				// suggestion with ActualWidth 200 gives 240; no child, several children or an
				// unparsable width gives 40.
				double right = (SuggestionHost.Children.Count == 1 && double.TryParse(SuggestionHost.Children[0].GetValue(FrameworkElement.ActualWidthProperty).ToString(), out width)) ? width + 40.0 : 40.0;
				ThicknessAnimation animation = new ThicknessAnimation(new Thickness(0.0, 0.0, right, 0.0), new TimeSpan(0, 0, 0, 0, 250));
				SearchPanel.BeginAnimation(FrameworkElement.MarginProperty, animation);
				SearchResultsPanel.Visibility = Visibility.Visible;
				ChangePageAnimation(StringResolver.Lookup(-465979278), SearchResultsPanel);
				searchOpen = true;
			}
		}

		/// <summary>
		/// Returns the mode active after the switch, or Normal when the main window is not a
		/// MainWindow2.
		/// </summary>
		public static WindowMode ApplyWindowMode(WindowMode mode)
		{
			MainWindow2 mainWindow = Application.Current?.MainWindow as MainWindow2;
			mainWindow?.SwitchWindowMode(mode);
			return mainWindow != null ? mainWindow.windowMode : WindowMode.Normal;
		}

		/// <summary>
		/// Example: from FullScreen, a FullScreen request becomes Normal and restores the saved
		/// size. A MiniPlayer request first recurses into Normal to restore the layout, then
		/// snapshots that restored layout.
		/// </summary>
		public void SwitchWindowMode(WindowMode mode)
		{
			if (windowMode == mode)
			{
				mode = WindowMode.Normal;
			}
			if (windowMode == WindowMode.Normal && mode == WindowMode.Normal)
			{
				return;
			}
			if ((windowMode == WindowMode.FullScreen && mode == WindowMode.MiniPlayer) || (windowMode == WindowMode.MiniPlayer && mode == WindowMode.FullScreen))
			{
				SwitchWindowMode(WindowMode.Normal);
			}
			// After a recursive return to Normal, windowMode is already Normal, so this
			// restoration runs only once.
			if (windowMode == WindowMode.MiniPlayer)
			{
				base.Top = savedWindow.Top;
				base.Left = savedWindow.Left;
			}
			switch (mode)
			{
			case WindowMode.FullScreen:
			{
				// Full-screen records no position, because only MiniPlayer moves the window.
				WindowSnapshot snapshot = new WindowSnapshot();
				snapshot.Width = base.Width;
				snapshot.Height = base.Height;
				snapshot.WindowState = base.WindowState;
				savedWindow = snapshot;
				base.Visibility = Visibility.Collapsed;
				base.Topmost = true;
				base.WindowStyle = WindowStyle.None;
				base.ResizeMode = ResizeMode.NoResize;
				base.WindowState = WindowState.Maximized;
				base.Visibility = Visibility.Visible;
				break;
			}
			case WindowMode.MiniPlayer:
			{
				WindowSnapshot snapshot = new WindowSnapshot();
				snapshot.Width = base.Width;
				snapshot.Height = base.Height;
				snapshot.WindowState = base.WindowState;
				snapshot.Left = base.Left;
				snapshot.Top = base.Top;
				savedWindow = snapshot;
				base.WindowStyle = WindowStyle.None;
				base.WindowState = WindowState.Normal;
				base.MinWidth = 320.0;
				base.Width = 640.0;
				base.MinHeight = 180.0;
				base.Height = 360.0;
				// Anchors the 640-wide window 20 px in from the right and top of the primary
				// screen. Example: on a 1920-wide screen, Left = 1260 and the right edge sits at
				// 1900.
				base.Left = SystemParameters.PrimaryScreenWidth - 660.0;
				base.Top = 20.0;
				base.ResizeMode = ResizeMode.NoResize;
				base.Topmost = true;
				break;
			}
			case WindowMode.Normal:
				// savedWindow is never null here: Normal to Normal returns early, and any other
				// current mode came from a branch that stored a snapshot.
				base.WindowState = savedWindow.WindowState;
				base.Topmost = false;
				base.MinHeight = 180.0;
				base.MinWidth = 320.0;
				base.Height = savedWindow.Height;
				base.Width = savedWindow.Width;
				base.ResizeMode = ResizeMode.CanResize;
				base.WindowStyle = WindowStyle.SingleBorderWindow;
				savedWindow = null;
				break;
			}
			windowMode = mode;
		}

		public static string GetSearchText()
		{
			// These helpers cast MainWindow directly, so a main window of another type throws
			// InvalidCastException. Only a null main window is skipped.
			return ((MainWindow2)Application.Current.MainWindow)?.SearchTextBox.Text;
		}

		public static void NavigateToPage(Page page)
		{
			((MainWindow2)Application.Current.MainWindow)?.PushPage(page);
		}

		public static void PopPage()
		{
			((MainWindow2)Application.Current.MainWindow)?.RemoveTopPage();
		}

		public static void ClearPages()
		{
			((MainWindow2)Application.Current.MainWindow)?.RemoveAllPages();
		}

		public static void ShowOverlayElement(FrameworkElement element)
		{
			((MainWindow2)Application.Current.MainWindow)?.ShowElement(element);
			// Every page change also reapplies the search header from a fresh SearchResult,
			// dropping the previous page's handler and suggestion.
			ShowSearchResult(new SearchResult());
		}

		public static void HideDimOverlay()
		{
			MainWindow2 mainWindow = Application.Current.MainWindow as MainWindow2;
			if (mainWindow != null)
			{
				mainWindow.BlurOverlay.Visibility = Visibility.Collapsed;
			}
		}

		public static void ShowDimOverlay()
		{
			MainWindow2 mainWindow = Application.Current.MainWindow as MainWindow2;
			if (mainWindow != null)
			{
				mainWindow.BlurOverlay.Visibility = Visibility.Visible;
			}
		}

		public static void ShowSearchResult(SearchResult result)
		{
			MainWindow2 mainWindow = Application.Current.MainWindow as MainWindow2;
			mainWindow?.ApplySearchResult(result);
		}

		/// <summary>
		/// Collapses the results panel the same way the toggle does, then swaps the text handler.
		/// The placeholder is shown only when the result supplies a handler.
		/// </summary>
		private void ApplySearchResult(SearchResult result)
		{
			ChangePageAnimation(StringResolver.Lookup(-465979287), SearchPanel);
			Storyboard clone = ((Storyboard)FindResource(StringResolver.Lookup(-465979080))).Clone();
			clone.Completed += StoryBoardExpandOnCompleted;
			clone.Begin(SearchResultsPanel);
			searchOpen = false;
			HeaderText.Text = result.HeaderText;
			if (searchTextChanged != null)
			{
				SearchTextBox.TextChanged -= searchTextChanged;
			}
			if (result.SearchHandler != null)
			{
				SearchPlaceholder.Visibility = Visibility.Visible;
				searchTextChanged = result.SearchHandler;
				SearchTextBox.TextChanged += result.SearchHandler;
			}
			else
			{
				SearchPlaceholder.Visibility = Visibility.Collapsed;
			}
			if (result.Suggestion != null)
			{
				// The host takes the suggestion's declared Width, which the toggle later reads
				// back as ActualWidth to size the margin.
				SuggestionHost.Children.RemoveRange(0, SuggestionHost.Children.Count);
				SuggestionHost.Width = ((FrameworkElement)result.Suggestion).Width;
				SuggestionHost.Children.Add(result.Suggestion);
			}
			else
			{
				SuggestionHost.Children.RemoveRange(0, SuggestionHost.Children.Count);
			}
		}

		/// <summary>
		/// The replacement waits for the first storyboard's Completed on the current content, and
		/// only then is the new element set and the second storyboard started.
		/// </summary>
		private void ShowElement(FrameworkElement element)
		{
			Storyboard clone = ((Storyboard)FindResource(StringResolver.Lookup(-465979080))).Clone();
			clone.Completed += delegate
			{
				ContentFrame.Content = element;
				ChangePageAnimation(StringResolver.Lookup(-465979047), ContentFrame);
			};
			clone.Begin(ContentFrame);
		}

		private void PushPage(Page page)
		{
			// The frame spans both grid rows and starts fully transparent, leaving its appearance
			// to the storyboard begun on it after it is added.
			Frame frame = new Frame();
			Grid.SetRowSpan(frame, 2);
			frame.Opacity = 0.0;
			frame.Content = page;
			Storyboard fadeIn = FindResource(StringResolver.Lookup(-465979047)) as Storyboard;
			Storyboard storyboard = (Storyboard)FindResource(StringResolver.Lookup(-465979301));
			storyboard?.Begin();
			PageStack.Children.Add(frame);
			fadeIn?.Begin(frame);
		}

		private void RemoveAllPages()
		{
			for (int i = 0; i < PageStack.Children.Count; i++)
			{
				RemoveTopPage();
			}
			// Clear removes every frame at once, without waiting for the storyboards started by
			// the loop above.
			PageStack.Children.Clear();
		}

		private void RemoveTopPage()
		{
			// Needs at least one frame on PageStack; with none, the index is -1 and the indexer
			// throws. The frame itself is removed only when the cloned storyboard completes.
			FrameworkElement element = PageStack.Children[PageStack.Children.Count - 1] as FrameworkElement;
			Storyboard storyboard = FindResource(StringResolver.Lookup(-465979080)) as Storyboard;
			if (element != null && storyboard != null)
			{
				Storyboard clone = storyboard.Clone();
				Storyboard popEffect = (Storyboard)FindResource(StringResolver.Lookup(-465979346));
				popEffect.Begin();
				clone.Completed += delegate
				{
					RemovePage(element);
				};
				clone.Begin(element);
			}
		}

		private void RemovePage(UIElement element)
		{
			PageStack.Children.Remove(element);
		}

		private async void ThemeEditor_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			string themeSelected;
			Theme theme;
			// Cycles on the first letter of the stored theme name: 'D' moves to the second theme,
			// 'O' to the third, 'L' to the fourth, and anything else to the first.
			switch (AppSettings.Instance.Theme.FirstOrDefault())
			{
			case 'D':
				themeSelected = StringResolver.Lookup(-465979120);
				theme = ThemeProvider.GetSecondTheme();
				break;
			case 'O':
				themeSelected = StringResolver.Lookup(-465979165);
				theme = ThemeProvider.GetThirdTheme();
				break;
			case 'L':
				themeSelected = StringResolver.Lookup(-465979137);
				theme = ThemeProvider.GetFourthTheme();
				break;
			default:
				themeSelected = StringResolver.Lookup(-465992331);
				theme = ThemeProvider.GetFirstTheme();
				break;
			}
			// On the settings page, only the page's selected item changes; elsewhere the name is
			// stored and the theme is applied behind a busy page held for 2 s.
			if (ContentFrame.Content is SettingsPage)
			{
				((SettingsPage)ContentFrame.Content).ThemeSelectedItem = themeSelected;
			}
			else
			{
				AppSettings.Instance.Theme = themeSelected;
				ArcsHost applyingThemeControl = new ArcsHost
				{
					contentPanel = { Visibility = Visibility.Collapsed }
				};
				NavigateToPage(applyingThemeControl);
				StyleManager.SetAppTheme(theme);
				await Task.Run(delegate
				{
					// The wait sleeps on a pool thread, so the UI keeps animating during those 2
					// s.
					Thread.Sleep(2000);
				});
				applyingThemeControl.IsArcsActive = false;
				PopPage();
			}
			base.InvalidateVisual();
		}

		public static async Task RefreshAccountsAsync(IList<Account> users)
		{
			MainWindow2 mainWindow = Application.Current.MainWindow as MainWindow2;
			if (mainWindow != null)
			{
				await mainWindow.LoadAccountsAsync(users);
			}
		}

		/// <summary>
		/// Example: with 4 accounts, the third finished save sets counter to 3, and the page shows
		/// 75 and "75%". With no accounts, WhenAll completes at once and no division runs.
		/// </summary>
		private async Task LoadAccountsAsync(ICollection<Account> users)
		{
			AccountProgressPage progressWindow = new AccountProgressPage(users.Count);
			int counter = 0;
			NavigateToPage(progressWindow);
			// The progress page is updated on the UI thread, one call per finished save, so the
			// calls never race on the counter.
			Action showProgress = delegate
			{
				counter++;
				progressWindow.playlist.StatusLabelBar.Content = counter / (float)users.Count * 100f;
				progressWindow.contentProgress.Text = ((int)((float)counter / (float)users.Count * 100f)).ToString() + "%";
				progressWindow.playlist.progress.Value = counter / (float)users.Count * 100f;
			};
			// This continuation runs on pool threads, so it hands the update to the UI thread and
			// waits until it is shown. A failed save rethrows here, so the load fails with it.
			Action<Task> onAccountSaved = delegate(Task save)
			{
				save.GetAwaiter().GetResult();
				UiDispatcher.Invoke(showProgress);
			};
			await Task.Run(async delegate
			{
				Task[] tasks = new Task[users.Count];
				users.ForEachEnumerable(delegate(Account acc, int index)
				{
					Func<Task> saveAccount = async delegate
					{
						await Task.Run(delegate
						{
							AccountService.Save(acc);
						}).ContinueWith(onAccountSaved).ConfigureAwait(false);
					};
					tasks[index] = saveAccount();
				}, 0);
				try
				{
					await Task.WhenAll(tasks).ConfigureAwait(false);
					// Holds the finished progress page for 100 ms before it is popped.
					await Task.Delay(100);
				}
				finally
				{
					// Every save and its progress update are done by now, so the progress page is
					// popped on the UI thread before the task completes; after a failed save it is
					// popped too, and the task then fails with that save's exception.
					await UiDispatcher.InvokeAsync(delegate
					{
						PopPage();
					}, DispatcherPriority.Send);
				}
			}).ConfigureAwait(false);
		}

		private void IptvTestWeb(object sender, MouseButtonEventArgs e)
		{
			// Starts a process from the looked-up string, passed to Process.Start unchanged.
			Process.Start(StringResolver.Lookup(-465979337));
		}

		private void AccountsClick(object sender, MouseButtonEventArgs e)
		{
			ShowOverlayElement(new LibraryPage(VersionText));
			CloseSideMenu();
			// Exactly one of the three indicators is left at opacity 1, marking the section shown.
			DefaultPageIndicator.Opacity = 0.0;
			SettingsIndicator.Opacity = 0.0;
			AccountsIndicator.Opacity = 1.0;
		}

		private void SettingsClick(object sender, MouseButtonEventArgs e)
		{
			ShowOverlayElement(new SettingsPage());
			CloseSideMenu();
			DefaultPageIndicator.Opacity = 0.0;
			AccountsIndicator.Opacity = 0.0;
			SettingsIndicator.Opacity = 1.0;
		}

		public void ShowDefaultPage()
		{
			ShowOverlayElement(new MainPage(false));
			CloseSideMenu();
			DefaultPageIndicator.Opacity = 1.0;
			AccountsIndicator.Opacity = 0.0;
			SettingsIndicator.Opacity = 0.0;
		}

		private void HomeClick(object sender, MouseButtonEventArgs e)
		{
			ShowDefaultPage();
		}

		private void PlayerClick(object sender, MouseButtonEventArgs e)
		{
			// An indicator below 1 means another section is shown, so the main page is brought
			// back first; otherwise the current content stays.
			if (DefaultPageIndicator.Opacity < 1.0)
			{
				ShowOverlayElement(new MainPage(false));
			}
			CloseSideMenu();
			DefaultPageIndicator.Opacity = 1.0;
			AccountsIndicator.Opacity = 0.0;
			SettingsIndicator.Opacity = 0.0;
			// A forced full collection runs before the PlayerPage frame is pushed above the
			// current content.
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
			NavigateToPage(new PlayerPage(null, null));
		}

		public static void RequestRestart()
		{
			// Both requests only send a control code through PlayerHost; nothing in this window
			// acts on them.
			PlayerHost.Send(ControlCode.Restart);
		}

		public static void RequestShutdown()
		{
			PlayerHost.Send(ControlCode.Shutdown);
		}

		private void ClearSearchTextAfterFade()
		{
			Thread.Sleep(500);
			UiDispatcher.InvokeWithPriority(ClearSearchText, DispatcherPriority.Send);
		}

		private void ClearSearchText()
		{
			SearchTextBox.Text = StringExtensions.Empty;
		}

		private void StoryBoardOnCompleted(object sender, EventArgs eventArgs)
		{
			// Hidden keeps the panel's layout space while it stops rendering.
			SearchResultsPanel.Visibility = Visibility.Hidden;
		}

		private void StoryBoardExpandOnCompleted(object sender, EventArgs eventArgs)
		{
			SearchResultsPanel.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Holds the layout values that SwitchWindowMode captures when leaving Normal mode and
		/// restores on return.
		/// </summary>
		internal sealed class WindowSnapshot
		{
			public double Width { get; set; }

			public double Height { get; set; }

			public WindowState WindowState { get; set; }

			public double Left { get; set; }

			public double Top { get; set; }
		}
	}
}
