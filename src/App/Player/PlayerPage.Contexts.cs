/*
 * Holds the helper objects that PlayerPage's asynchronous handlers use to carry state between
 * await points and dispatcher callbacks. Loading a playlist first cancels any running connect and
 * load token sources. It may then check a PIN, create fresh sources, show an ArcsHost overlay with
 * a cancel button, clear the entry list and run the stream load on a worker task. Import and
 * refresh contexts load entries with the page's load token and apply them on the UI dispatcher.
 * They then post a call that deactivates the overlay and closes it. Cancel handlers cancel that
 * shared token and hide the overlay synchronously, so these paths expect
 * PlayerPage.loadCancellation to be set before they run.
 */
namespace App.Player
{
  using libmpv;
  using libmpv.Extensions;
  using belreren.M3U;
  using belreren.M3U.Models;
  using belreren.M3U.Xtream.Entities;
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
  using System.Windows.Controls.Primitives;
  using System.Windows.Markup;
  using System.Windows.Media.Animation;
  using System.Windows.Threading;

  public sealed partial class PlayerPage : Page, INotifyPropertyChanged, IComponentConnector
  {
    /// <summary>
    /// Carries a pending import's cancel overlay and entry details; Owner.Selection supplies the
    /// page, the source label and the index that selects file or URL loading.
    /// </summary>
    private sealed class SubtitleContext
    {
      public ArcsHost CancelPage;

      public string EntryName;

      public double EntryDuration;

      public PlayerPage.PendingRequestContext Owner;

      /// <summary>
      /// Cancels the page's load token only if it exists and is not already cancelled, so repeated
      /// clicks are harmless; the overlay is then hidden synchronously on the UI thread.
      /// </summary>
      internal void OnCancelClick(object sender, RoutedEventArgs e)
      {
        if (Owner.Selection.Page.loadCancellation != null && !Owner.Selection.Page.loadCancellation.IsCancellationRequested)
        {
          Owner.Selection.Page.loadCancellation.Cancel();
        }
        UiDispatcher.Invoke(new Action(HideLoading));
      }

      internal void HideLoading()
      {
        CancelPage.IsArcsActive = false;
        Owner.Selection.Page.CloseOverlay();
      }

      internal async Task RunImportAsync()
      {
        PlayerPage.ApplyEntriesClosure closure = new PlayerPage.ApplyEntriesClosure();
        closure.context = this;
        IList items;
        // Index 1 means Label holds a file path; any other index treats Label as a URL. Both loads
        // receive the page's load token, which OnCancelClick cancels.
        if (Owner.Selection.Index == 1)
        {
          items = await PlaylistLoader.LoadFromFileAsync(Owner.Selection.Label, Owner.Selection.Page.loadCancellation.Token);
        }
        else
        {
          items = await PlaylistLoader.LoadFromUrlAsync(Owner.Selection.Label, Owner.Selection.Page.loadCancellation.Token);
        }

        closure.items = items;
        // A null or empty result skips ApplyEntries, but the overlay is still closed below.
        if (closure.items != null && closure.items.Count > 0)
        {
          // Entries are applied through the dispatcher and awaited, so they are in place before
          // the close is queued.
          await UiDispatcher.InvokeAsync(new Action(closure.ApplyEntries));
        }

        // Post queues the close instead of running it inline; it runs for empty and non-empty
        // results alike. If either load throws, this line is not reached and the overlay stays
        // open.
        UiDispatcher.Post(new Action(HideLoadingAfterImport));
      }

      internal void HideLoadingAfterImport()
      {
        CancelPage.IsArcsActive = false;
        Owner.Selection.Page.CloseOverlay();
      }

      internal void AddEntry()
      {
        // The new entry's number is the current count plus one; for example, 3 existing entries
        // give number 4. Owner.Selection.Label and EntryDuration are passed along with EntryName.
        Owner.Selection.Page.playlistEntries.Add(new M3UEntry(Owner.Selection.Page.playlistEntries.Count + 1, EntryName, Owner.Selection.Label, null, EntryDuration));
      }
    }

    /// <summary>
    /// Runs the playlist load as an async void operation: MoveNext awaits LoadAsync and reports
    /// either completion or the thrown exception to Builder, setting State to -2 in both cases.
    /// </summary>
    private sealed class LoadPlaylistStateMachine : IAsyncStateMachine
    {
      public int State;

      public AsyncVoidMethodBuilder Builder;

      public string PlaylistName;

      public string PlaylistUrl;

      public PlayerPage Page;

      async void IAsyncStateMachine.MoveNext()
      {
        try
        {
          await LoadAsync();
        }
        catch (Exception exception)
        {
          State = -2;
          Builder.SetException(exception);
          return;
        }

        State = -2;
        Builder.SetResult();
      }

      private async Task LoadAsync()
      {
        PlayerPage.StreamLoadContext context = new PlayerPage.StreamLoadContext();
        context.page = Page;
        context.categoryKey = PlaylistName;
        // A connect still running is cancelled and the field cleared; a new source replaces it
        // before the overlay is shown.
        if (Page.connectCancellation != null && !Page.connectCancellation.IsCancellationRequested)
        {
          Page.connectCancellation.Cancel();
          Page.connectCancellation = null;
        }

        // An empty playlist name falls back to a fixed resolved key, which the PIN check below
        // also compares against.
        if (context.categoryKey.IsNullOrEmpty())
        {
          context.categoryKey = StringResolver.Lookup(-465980557);
        }

        string pin = MainWindow2.AppSettings.Instance.Pin;
        // The PIN check runs only when a PIN is set and either the key equals that fallback key or
        // the URL contains either of two resolved substrings, compared case-insensitively.
        if (pin.Any() && (context.categoryKey == StringResolver.Lookup(-465980557) || PlaylistUrl.IndexOfAnyArray(new string[2]
        {
          StringResolver.Lookup(-465980665),
          StringResolver.Lookup(-465980643)
        }, StringComparison.OrdinalIgnoreCase) != -1))
        {
          StatusCode status = await EntryLoader.CheckPinAsync(pin, Page);
          // Any status other than Success clears the status text and ends the load before any
          // token, overlay or list is touched.
          if (status != StatusCode.Success)
          {
            Page.statusText.Text = StringExtensions.Empty;
            return;
          }
        }

        if (!PlaylistUrl.IsNullOrEmpty())
        {
          Page.NotificationMessage = StringResolver.Lookup(-465980695) + PlaylistUrl;
        }

        // The previous load token is cancelled so a task still holding it sees cancellation, and
        // the field is then replaced with a new source.
        if (Page.loadCancellation != null && !Page.loadCancellation.IsCancellationRequested)
        {
          Page.loadCancellation.Cancel();
          Page.loadCancellation = null;
        }

        Page.loadCancellation = new CancellationTokenSource();
        Page.connectCancellation = new CancellationTokenSource();
        context.loadingPage = new ArcsHost();
        context.loadingPage.CancelClick += context.OnCancelClick;
        Page.ShowOverlay(context.loadingPage);
        Page.emptyHint.Visibility = Visibility.Collapsed;
        // Entries are cleared before the worker starts, so the stream load fills an empty list.
        Page.playlistEntries.Clear();
        // The token given to Task.Run only stops the start if it is already cancelled;
        // LoadStreamAsync reaches the page and its sources through context.
        await Task.Run((Func<Task>)context.LoadStreamAsync, Page.loadCancellation.Token);
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    /// <summary>
    /// Shows a content-less overlay and a loading animation while the portal host name is resolved,
    /// then shows that name and closes the overlay.
    /// </summary>
    private sealed class ShowLoadingStateMachine : IAsyncStateMachine
    {
      public int State;

      public AsyncVoidMethodBuilder Builder;

      public object Sender;

      public RoutedEventArgs EventArgs;

      public PlayerPage Page;

      async void IAsyncStateMachine.MoveNext()
      {
        try
        {
          ArcsHost cancelPage = new ArcsHost
          {
            contentPanel = { Visibility = Visibility.Collapsed }
          };
          Page.ShowOverlay(cancelPage);
          Storyboard storyboard = Page.FindResource(StringResolver.Lookup(-465978501)) as Storyboard;
          // The storyboard is cloned before it is started on loadingIndicator; a resource that is
          // not a Storyboard leaves animation null and skips Begin.
          Storyboard animation = storyboard?.Clone();
          animation?.Begin(Page.loadingIndicator);
          // No cancellation token is passed, so this resolve cannot be cancelled from here; if it
          // throws, the overlay is not closed and the exception goes to Builder.
          string sourceName = await PlayEntryResolver.ResolveHostAsync(Page.GetPortalUrl(), default(CancellationToken));
          Page.ShowSourceName(sourceName);
          cancelPage.IsArcsActive = false;
          Page.CloseOverlay();
        }
        catch (Exception exception)
        {
          State = -2;
          Builder.SetException(exception);
          return;
        }

        State = -2;
        Builder.SetResult();
      }

      [DebuggerHidden]
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
      {
      }
    }

    private sealed class CategoryContext
    {
      public XtreamCategory Category;

      public PlayerPage Page;
    }

    private sealed class SeriesLoadContext
    {
      public IList Items;

      public PlayerPage Page;

      /// <summary>
      /// sourceType 'X' means the items are XtreamSeries; any other type treats them as
      /// MagCategory. The selection refresh is then dispatched at Send, the highest dispatcher
      /// priority.
      /// </summary>
      internal void LoadItems()
      {
        if (Page.sourceType == 'X')
        {
          Items.ForEachEnumerable<XtreamSeries>(Page.AddSeriesItem);
        }
        else
        {
          Items.ForEachEnumerable<MagCategory>(Page.AddMagCategory);
        }

        UiDispatcher.InvokeWithPriority(Page.RefreshSelection, DispatcherPriority.Send);
      }
    }

    /// <summary>
    /// Follows the same load-then-close sequence as SubtitleContext's import, but always loads from
    /// the file path in matcher.key.
    /// </summary>
    private sealed class PlaylistLoadContext
    {
      public ArcsHost loadingPage;

      public PlayerPage.TrackMatcher matcher;

      internal void OnCancelClick(object sender, RoutedEventArgs e)
      {
        if (matcher.page.loadCancellation != null && !matcher.page.loadCancellation.IsCancellationRequested)
        {
          matcher.page.loadCancellation.Cancel();
        }
        UiDispatcher.Invoke(new Action(HideLoading));
      }

      internal void HideLoading()
      {
        loadingPage.IsArcsActive = false;
        matcher.page.CloseOverlay();
      }

      internal async Task LoadPlaylistAsync()
      {
        PlayerPage.EntryListAdder adder = new PlayerPage.EntryListAdder();
        adder.host = this;
        // matcher.page.loadCancellation must be non-null here because its Token is read directly.
        adder.items = await PlaylistLoader.LoadFromFileAsync(matcher.key, matcher.page.loadCancellation.Token);
        if (adder.items != null && adder.items.Count > 0)
        {
          await UiDispatcher.InvokeAsync(new Action(adder.AddEntriesAndHideLoader));
        }

        UiDispatcher.Post(new Action(HideLoadingAfterRefresh));
      }

      internal void HideLoadingAfterRefresh()
      {
        loadingPage.IsArcsActive = false;
        matcher.page.CloseOverlay();
      }
    }

    private sealed class ConnectRequestContext
    {
      public CategoryData Result;

      public PlayerPage.ConnectionScope Page;

      /// <summary>
      /// Reuses already fetched entries when Result has any; otherwise it creates a new load token
      /// and fetches the category through ConnectApi (sourceType 'X') or the portal resolver. In
      /// every path that completes, the overlay is closed and the playlist panel opened afterwards.
      /// </summary>
      internal async Task RunSearchAsync()
      {
        if (Result?.GetEntries() != null && Result.GetEntries().Count > 0)
        {
          // The category filter is shown only when IsLogoEnabled returns true; the reuse branch
          // relies on an existing load token.
          Page.owner.categoryFilter.Visibility = ((!Page.owner.IsLogoEnabled()) ? Visibility.Collapsed : Visibility.Visible);
          Page.owner.allEntries.ReplaceAll(Result.GetEntries(), Page.owner.loadCancellation.Token);
        }
        else
        {
          // A fresh load token is always created in this branch, so the fetch and ReplaceAll below
          // use the new token.
          if (Page.owner.loadCancellation != null && !Page.owner.loadCancellation.IsCancellationRequested)
          {
            Page.owner.loadCancellation.Cancel();
            Page.owner.loadCancellation = null;
          }

          Page.owner.loadCancellation = new CancellationTokenSource();
          if (Page.owner.sourceType == 'X')
          {
            Result = await ConnectApi.GetCategoryAsync(Page.owner.GetServerUrl(), Page.owner.GetUserName(), Page.owner.GetPassword(), Page.owner.GetUserAgent(), Page.sourceName, Page.owner.loadCancellation.Token);
          }
          else
          {
            Result = await PlayEntryResolver.GetCategoryAsync(Page.sourceName, Page.owner.GetPortalUrl(), StringExtensions.Empty, Page.owner.loadCancellation.Token);
          }

          // Only a non-empty fetched result updates the source name and entries; an empty one
          // leaves the old entries in place and still closes the overlay.
          if (Result?.GetEntries() != null && Result.GetEntries().Count > 0)
          {
            Page.owner.ShowSourceName(Result.GetSourceName());
            Page.owner.categoryFilter.Visibility = ((!Page.owner.IsLogoEnabled()) ? Visibility.Collapsed : Visibility.Visible);
            Page.owner.allEntries.ReplaceAll(Result.GetEntries(), Page.owner.loadCancellation.Token);
          }
        }

        Page.cancelPage.IsArcsActive = false;
        Page.owner.CloseOverlay();
        // TogglePlaylistPanel is called only when the panel is not visible, so here it always
        // opens the panel.
        if (Page.owner.playlistPanel.Visibility != Visibility.Visible)
        {
          Page.owner.TogglePlaylistPanel();
        }
      }
    }

    private sealed class TrackMenuContext
    {
      public string TrackName;

      public PlayerPage Page;

      internal void OnTrackMenuClick(object item)
      {
        if (item is MenuItem menuItem)
        {
          // Checks the menu item whose header equals TrackName and unchecks any other item passed
          // in; a header that is not a string makes the cast throw.
          menuItem.IsChecked = ((string)menuItem.Header == TrackName);
        }
      }

      internal void ApplyVideoTrack()
      {
        Page.mpvPlayer.VideoTrack = TrackName;
      }
    }

    private sealed class SaveEntriesContext
    {
      public IList Entries;

      public PlayerPage.CancelHandler Owner;

      internal void SaveEntries()
      {
        // Entries must actually be a List<M3UEntry>, or the cast throws. After the replace, the
        // refresh button is disabled and the status text hidden.
        Owner.loadContext.owner.playlistEntries.ReplaceAll((List<M3UEntry>)Entries, Owner.loadContext.owner.loadCancellation.Token);
        Owner.loadContext.owner.refreshButton.IsEnabled = false;
        Owner.loadContext.owner.statusText.Visibility = Visibility.Collapsed;
      }
    }

    private sealed class ErrorContext
    {
      public Exception Error;

      public PlayerPage Page;

      internal void ShowError()
      {
        // The resolved format string receives the exception's type and message as arguments 0 and
        // 1.
        Page.NotificationMessage = string.Format(StringResolver.Lookup(-465980629), Error.GetType(), Error.Message);
      }
    }

    private sealed partial class PlayerInitializer
    {
      public int state;

      public AsyncVoidMethodBuilder builder;

      public object sender;

      public RoutedEventArgs eventArgs;

      public PlayerPage page;

      private PlayerPage.PlaylistClickContext capture;

      private double playlistWidth;

      private double marginRight;

      private string configPath;

      private TaskAwaiter awaiter;
    }
  }
}
