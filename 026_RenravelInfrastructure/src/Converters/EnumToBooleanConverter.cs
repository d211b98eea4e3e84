namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Globalization;

    /// <summary>
    /// Converter used to convert to and from an enum and a boolean.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Called to convert an enum value to a boolean.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The formatting information.</param>
        /// <param name="culture">The culture to use when converting.</param>
        /// <returns>The converted value.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Typically used for radio buttons. The parameter must be a boxed value of the same
            // enum type, otherwise Equals is false, and a null value throws.
            return value.Equals(parameter);
        }

        /// <summary>
        /// Called to convert a boolean to the enum value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The formatting information.</param>
        /// <param name="culture">The culture to use when converting.</param>
        /// <returns>The converted value.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns DoNothing so the source keeps its value. Only the checked choice
            // writes its enum value back.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
