/*
 * Maps true to Visible and false to Hidden, so the element keeps its layout space while invisible;
 * converting back treats only Visible as true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityHiddenConverter : ValueConverter<bool, Visibility>
    {
        public override Visibility Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!value)
            {
                return Visibility.Hidden;
            }

            return Visibility.Visible;
        }

        public override bool ConvertBack(Visibility value, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed, as well as Hidden, converts back to false.
            return value == Visibility.Visible;
        }
    }
}
