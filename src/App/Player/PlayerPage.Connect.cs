/*
 * Handles player errors and loads playlist entries for the player page. An error is shown as a
 * notification and then leads either to a delayed retry or to a fallback stream. Connecting picks
 * one of three entry lists by mode, runs ProcessEntryAsync over it from the UI dispatcher at Send
 * priority, and then releases the entries cancellation source.
 */
namespace App.Player
{
    using libmpv.Extensions;
    using libmpv.Player;
    using belreren.M3U.Models;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public sealed partial class PlayerPage
    {
        /// <summary>
        /// The message is posted first so it shows even when a retry follows; a retry needs
        /// CanRetryStream and a stream URL that yields anything, and waits 1.5 seconds before
        /// RetryStream is posted.
        /// </summary>
        private async void MpvPlayer_MpvEncounteredError(object sender, MpvErrorEventArgs e)
        {
            UiDispatcher.Post(() =>
            {
                this.NotificationMessage = e.Text;
            });
            if (this.CanRetryStream() && this.GetStreamUrl().Any())
            {
                await Task.Delay(1500);
                UiDispatcher.Post(this.RetryStream);
            }
            else
            {
                UiDispatcher.Post(this.PlayFallbackStream);
            }
        }

        /// <summary>
        /// Async void wrapper: callers continue at once and can neither await the clearing of the
        /// track menus nor catch its exceptions.
        /// </summary>
        private async void ResetTrackMenus()
        {
            await UiDispatcher.InvokeAsync(this.ClearTrackMenus);
        }

        private async Task ConnectAsync(ConnectMode mode = default, CancellationToken cancellationToken = default)
        {
            try
            {
                switch (mode)
                {
                    case ConnectMode.Default:
                        await UiDispatcher.InvokeAsync(async () =>
                        {
                            if (this.playlistEntries?.Count > 0)
                            {
                                // ConfigureAwait(false) lets the code after the loop continue
                                // without returning to the dispatcher thread.
                                await ((IEnumerable<M3UEntry>)this.playlistEntries).ParallelForEachAsync<M3UEntry>(ProcessEntryAsync, 4, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            }
                        }, DispatcherPriority.Send);
                        break;
                    case ConnectMode.Category:
                        await UiDispatcher.InvokeAsync(async () =>
                        {
                            if (this.secondaryEntries?.Count > 0)
                            {
                                await ((IEnumerable<M3UEntry>)this.secondaryEntries).ParallelForEachAsync<M3UEntry>(ProcessEntryAsync, 4, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            }
                        }, DispatcherPriority.Send);
                        break;
                    case ConnectMode.Series:
                        await UiDispatcher.InvokeAsync(async () =>
                        {
                            if (this.tertiaryEntries?.Count > 0)
                            {
                                await ((IEnumerable<M3UEntry>)this.tertiaryEntries).ParallelForEachAsync<M3UEntry>(ProcessEntryAsync, 4, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            }
                        }, DispatcherPriority.Send);
                        break;
                }
                // Reached only when the switch completes; any exception, cancellation included,
                // jumps to the empty catch and skips this cleanup.
                this.entriesCancellation?.Dispose();
                this.entriesCancellation = null;
            }
            catch
            {
            }
        }
    }
}
