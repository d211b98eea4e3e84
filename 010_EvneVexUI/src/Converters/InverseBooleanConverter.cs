/*
 * Negates a boolean one way; converting back is not overridden and throws from the base class.
 */
using System;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : ValueConverter<bool, bool>
    {
        public override bool Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            return !value;
        }
    }
}
