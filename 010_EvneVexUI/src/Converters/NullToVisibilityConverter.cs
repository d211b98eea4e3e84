/*
 * Shows an element only while the bound value is non-null and collapses it otherwise; the reverse
 * direction throws from the base class.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class NullToVisibilityConverter : ValueConverter<object, Visibility>
    {
        public override Visibility Convert(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }
}
