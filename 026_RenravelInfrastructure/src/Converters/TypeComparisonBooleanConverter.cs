/*
 * Returns true when the bound value is an instance of the Type passed as the converter parameter,
 * and false when either is null. Conversion back is not supported.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;

    public class TypeComparisonBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            // A non-null parameter that is not a Type makes this cast throw an
            // InvalidCastException.
            return value.IsInstanceOf((Type)parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
