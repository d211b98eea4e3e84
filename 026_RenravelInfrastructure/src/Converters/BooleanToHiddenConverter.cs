namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows;

    /// <summary>
    /// Converts a boolean value to a wpf visibility.
    /// </summary>
    public class BooleanToHiddenConverter : IValueConverter
    {
        /// <summary>
        /// Convert a boolean to a WPF visibility.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Any parameters.</param>
        /// <param name="culture">The culture to get the resources from.</param>
        /// <returns>The WPF visibility.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws for null or any value that is not a boolean. Hidden keeps the
            // element's layout space, unlike Collapsed, so surrounding content does not shift.
            return (bool)value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Any parameters.</param>
        /// <param name="culture">The culture to get the resources from.</param>
        /// <returns>Not supported.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way only and must be used from a OneWay binding.
            throw new NotSupportedException("Hidden to boolean conversion not supported");
        }
    }
}
