namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Converter used to convert to and from an enum and an integer.
    /// </summary>
    public class EnumToIntConverter : IValueConverter
    {
        /// <summary>
        /// Called to convert an enum value to an int.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The formatting information.</param>
        /// <param name="culture">The culture to use when converting.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing to int works only for enums whose underlying type is int; other underlying
            // types throw InvalidCastException.
            return (int)value;
        }

        /// <summary>
        /// Called to convert an int to the enum value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The formatting information.</param>
        /// <param name="culture">The culture to use when converting.</param>
        /// <returns>The converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert the int back to an enum if target is an enum type, otherwise keep it as the original int
            if (targetType.IsEnum)
            {
                // Enum.ToObject accepts any integral value, including ones with no named member;
                // for example 7 yields an enum value that matches no declared name.
                return Enum.ToObject(targetType, value);
            }

            return value;
        }
    }
}
