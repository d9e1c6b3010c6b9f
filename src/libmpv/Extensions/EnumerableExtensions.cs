using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions {
  /// <summary>
  /// Loops over sequences. A null sequence does nothing.
  /// </summary>
  public static class EnumerableExtensions {
    public static void ForEachEnumerable<T>( this IEnumerable<T> items, Action<T> action ) {
      if( items == null ) return;
      foreach( T item in items ) action( item );
    }

    /// <summary>
    /// Items that are not a T are skipped.
    /// </summary>
    public static void ForEachEnumerable<T>( this IEnumerable items, Action<T> action ) {
      if( items == null ) return;
      foreach( T item in items.OfType<T>() ) action( item );
    }

    /// <summary>
    /// Stops before the next item once the token is cancelled.
    /// </summary>
    public static void ForEachEnumerable<T>( this IEnumerable<T> items, Action<T> action, CancellationToken token ) {
      if( items == null ) return;
      foreach( T item in items ) {
        if( token.IsCancellationRequested ) return;
        action( item );
      }
    }

    /// <summary>
    /// Passes each item with its index, counting up from startIndex.
    /// </summary>
    public static void ForEachEnumerable<T>( this IEnumerable<T> items, Action<T, int> action, int startIndex ) {
      if( items == null ) return;
      int index = startIndex;
      foreach( T item in items ) action( item, index++ );
    }

    public static bool AnyEnumerable<T>( this IEnumerable<T> items, Func<T, bool> predicate ) => items != null && items.Any( predicate );

    /// <summary>
    /// Runs the body for every item, with at most degreeOfParallelism bodies running at once. A
    /// cancelled token stops new bodies from starting and ends the task as cancelled.
    /// </summary>
    public static async Task ParallelForEachAsync<T>( this IEnumerable<T> items, Func<T, CancellationToken, Task> body, int degreeOfParallelism, CancellationToken token ) {
      if( items == null ) return;
      var gate = new SemaphoreSlim( degreeOfParallelism );
      var running = new List<Task>();
      foreach( T item in items.ToList() ) {
        await gate.WaitAsync( token ).ConfigureAwait( false );
        running.Add( RunAsync( item ) );
      }
      await Task.WhenAll( running ).ConfigureAwait( false );

      async Task RunAsync( T item ) {
        try {
          await body( item, token ).ConfigureAwait( false );
        } finally {
          gate.Release();
        }
      }
    }
  }
}
