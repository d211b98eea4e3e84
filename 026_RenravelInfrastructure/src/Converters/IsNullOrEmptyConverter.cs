/*
 * Returns a boxed bool that is true for null or an empty string. ConvertBack hands the value back
 * unchanged.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;

    public class IsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value, such as the integer 5, fails the as-cast, so it also yields
            // true.
            return value == null || string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
