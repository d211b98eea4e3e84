/*
 * A multi-binding converter that yields true only when every bound value is a boolean true; it
 * converts one way only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    public sealed class AndBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool entries, such as an unset value, count as false; an empty array yields
            // true.
            return values.All(v => v is bool && (bool)v);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Converter function not defined.");
        }
    }
}
