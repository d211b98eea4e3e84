/*
 * Yields true for any non-null value, including empty strings and default value types such as 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class IsNotNullConverter : ValueConverter<object, bool>
    {
        public override bool Convert(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null;
        }
    }
}
