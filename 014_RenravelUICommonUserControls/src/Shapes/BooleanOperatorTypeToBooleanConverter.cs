/*
 * Maps a bound operator value to true when it equals the converter parameter, so each option in a
 * group can carry its own parameter.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BooleanOperatorTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Equals on a boxed enum is true only for the same enum type and value, so the
            // parameter must be the enum member itself, not its name as a string.
            if (value.Equals(parameter))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking leaves the source untouched, so only the option that becomes checked
            // writes back its parameter.
            if ((bool)value)
            {
                return parameter;
            }
            else
            {
                return Binding.DoNothing;
            }
        }
    }
}
