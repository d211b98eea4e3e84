/*
 * Tests whether a value is an instance of the Type given as parameter, including derived types and
 * implemented interfaces.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class IsOfTypeConverter : ValueConverter<object, bool>
    {
        public override bool Convert(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            Type convertToType = parameter as Type;
            if (convertToType == null)
            {
                throw new ArgumentException(string.Format("Converter parameter '{0}' is not a Type.", parameter));
            }

            // Null never matches; for example, a Button with parameter Control gives true.
            return value != null && convertToType.IsAssignableFrom(value.GetType());
        }
    }
}
