/*
 * Adds a numeric offset, taken from the converter parameter, to a bound int or double for one-way
 * bindings.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class OffsetValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // The value's runtime type decides the arithmetic and the parameter is converted
                // to the same type: int 10 with parameter "5" gives 15, and double 2.5 with "-1"
                // gives 1.5.
                if (value is int)
                {
                    // System.Convert is written out in full because the method named Convert hides
                    // the class name here.
                    var offset = System.Convert.ToInt32(parameter);
                    return (int)value + offset;
                }

                if (value is double)
                {
                    var offset = System.Convert.ToDouble(parameter);
                    return (double)value + offset;
                }
            }

            // A null parameter, or a value of any other type such as a float or null, passes
            // through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
