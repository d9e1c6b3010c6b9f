/*
 * Holds a list that raises the usual change events for each edit, while ReplaceAll swaps the whole
 * content and then announces it once, with two property-change notifications and one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// An observable collection whose whole content can be replaced with a single change notification.
/// </summary>
public sealed class BulkObservableCollection<T> : ObservableCollection<T> {
  public BulkObservableCollection() {
  }

  public BulkObservableCollection( IEnumerable<T> items ) : base( items ) {
  }

  public void ReplaceAll( IEnumerable<T> items, CancellationToken token ) {
    if( items == null ) return;

    // Editing Items directly skips the per-item events; a null source returns before clearing. On
    // cancellation the loop stops early, and the partial content is still announced.
    Items.Clear();
    foreach( T item in items ) {
      if( token.IsCancellationRequested ) break;
      Items.Add( item );
    }

    OnPropertyChanged( new PropertyChangedEventArgs( StringResolver.Lookup( -465990937 ) ) );
    OnPropertyChanged( new PropertyChangedEventArgs( StringResolver.Lookup( -465990925 ) ) );
    OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
  }
}
