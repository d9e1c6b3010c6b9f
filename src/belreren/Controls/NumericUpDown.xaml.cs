using System.Windows;
using System.Windows.Controls;

namespace belreren.Controls
{
    /// <summary>
    /// Routed args for a spinner change; Interval carries the step size.
    /// </summary>
    public class NumericUpDownChangedRoutedEventArgs : RoutedEventArgs
    {
        public NumericUpDownChangedRoutedEventArgs(RoutedEvent routedEvent, double interval) : base(routedEvent)
        {
            this.Interval = interval;
        }

        public double Interval { get; set; }
    }
}
