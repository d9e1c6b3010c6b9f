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

    /// <summary>
    /// A number box with up and down buttons. The value may be typed or stepped, and is kept
    /// between Minimum and Maximum.
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        /// <summary>
        /// Bubbles after every change of Value; the args' Interval is the change, new minus old.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericUpDown));

        public NumericUpDown()
        {
            InitializeComponent();
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// The step of the up and down buttons.
        /// </summary>
        public double Interval { get; set; } = 1;

        public double Minimum { get; set; } = double.MinValue;

        public double Maximum { get; set; } = double.MaxValue;

        public event RoutedEventHandler ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            NumericUpDown box = (NumericUpDown)d;
            double? number = (double?)value;
            return number.HasValue ? System.Math.Max(box.Minimum, System.Math.Min(box.Maximum, number.Value)) : number;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown box = (NumericUpDown)d;
            double change = ((double?)e.NewValue ?? 0) - ((double?)e.OldValue ?? 0);
            box.RaiseEvent(new NumericUpDownChangedRoutedEventArgs(ValueChangedEvent, change));
        }

        /// <summary>
        /// An empty box steps from 0; the result is then kept in range like any other value.
        /// </summary>
        private void Step(double interval)
        {
            Value = (Value ?? 0) + interval;
        }

        private void UpButtonClick(object sender, RoutedEventArgs e) => Step(Interval);

        private void DownButtonClick(object sender, RoutedEventArgs e) => Step(-Interval);
    }
}
