namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Converter used to convert to and from an enum and a readable string.
    /// </summary>
    public class EnumToReadableStringConverter : IValueConverter
    {
        /// <summary>
        /// Called to convert an enum value to a readable string.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The formatting information.</param>
        /// <param name="culture">The culture to use when converting.</param>
        /// <returns>Always null.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter throws a NullReferenceException here.
            Type t = parameter.GetType();

            return null;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The formatting information.</param>
        /// <param name="culture">The culture to use when converting.</param>
        /// <returns>Not supported.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
