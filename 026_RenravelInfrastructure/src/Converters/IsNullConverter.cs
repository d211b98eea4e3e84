/*
 * Reports whether the bound value is null as a boxed bool. ConvertBack passes the incoming value
 * through unchanged instead of reconstructing the original.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;

    public class IsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
