namespace App.Player
{
    using libmpv.Extensions;
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Any non-string value, null included, gives Collapsed. A string gives Visible unless
    /// IsNullOrEmpty reports it empty, so an empty message hides its element. ConvertBack always
    /// returns null, so this fits one-way bindings only.
    /// </summary>
    [ValueConversion(sourceType: typeof(string), targetType: typeof(Visibility))]
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is string message
            ? !message.IsNullOrEmpty() ? Visibility.Visible : Visibility.Collapsed
            : Visibility.Collapsed;

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            null;
    }
}
