using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Runs work on the application's UI thread. Invoke waits for the work; InvokeAsync returns a
/// task that ends with it; Post queues it and returns at once.
/// </summary>
public static class UiDispatcher {
  private static Dispatcher Dispatcher => Application.Current.Dispatcher;

  public static void Invoke( Action action ) => Dispatcher.Invoke( action );

  public static T Invoke<T>( Func<T> func, DispatcherPriority priority ) => Dispatcher.Invoke( func, priority );

  public static Task InvokeAsync( Action action, DispatcherPriority priority = DispatcherPriority.Normal ) => Dispatcher.InvokeAsync( action, priority ).Task;

  /// <summary>
  /// The task ends when the task that func returns has ended.
  /// </summary>
  public static Task InvokeAsync( Func<Task> func, DispatcherPriority priority ) => Dispatcher.InvokeAsync( func, priority ).Task.Unwrap();

  public static void InvokeWithPriority( Action action, DispatcherPriority priority ) => Dispatcher.Invoke( action, priority );

  public static void Post( Action action ) => Dispatcher.BeginInvoke( action );
}
