/*
 * Halves a bound double for one-way bindings, rounding up.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class HalfValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double; 7 becomes 3.5 and then 4, 6 stays 3, and the
            // result is returned as a double.
            return Math.Ceiling((double)value / 2);
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
