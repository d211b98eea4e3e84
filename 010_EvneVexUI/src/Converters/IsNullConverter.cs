/*
 * Yields true only for a null value; an empty string or a zero still counts as non-null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class IsNullConverter : ValueConverter<object, bool>
    {
        public override bool Convert(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null;
        }
    }
}
