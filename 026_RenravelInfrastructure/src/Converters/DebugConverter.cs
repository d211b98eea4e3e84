namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Globalization;
    using System.Diagnostics;

    /// <summary>
    /// Converter used for debug (break point setting among other things).
    /// </summary>
    public class DebugConverter : IValueConverter
    {
        /// <summary>
        /// Breaks into the debugger and passes the value through unchanged.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Any parameters.</param>
        /// <param name="culture">The culture to get the resources from.</param>
        /// <returns>The unchanged value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stops in the debugger on every binding evaluation, so this converter belongs only in
            // bindings being investigated.
            Debugger.Break();

            return value;
        }

        /// <summary>
        /// Breaks into the debugger and passes the value back unchanged.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">Any parameters.</param>
        /// <param name="culture">The culture to get the resources from.</param>
        /// <returns>The unchanged value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stops in the debugger on each write back to the source.
            Debugger.Break();

            return value;
        }
    }
}
