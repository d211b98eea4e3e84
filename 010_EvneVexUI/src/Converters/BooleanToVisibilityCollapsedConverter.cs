/*
 * Maps true to Visible and false to Collapsed, so a hidden element takes no layout space;
 * converting back treats only Visible as true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityCollapsedConverter : ValueConverter<bool, Visibility>
    {
        public override Visibility Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!value)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public override bool ConvertBack(Visibility value, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to false.
            return value == Visibility.Visible;
        }
    }
}
