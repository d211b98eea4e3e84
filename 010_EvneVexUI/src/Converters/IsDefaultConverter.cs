/*
 * Tests whether a boxed value type equals its type's default, built with Activator.CreateInstance;
 * for example, 0 or false gives true and 5 gives false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(ValueType), typeof(bool))]
    public class IsDefaultConverter : ValueConverter<ValueType, bool>
    {
        public override bool Convert(ValueType value, object parameter, System.Globalization.CultureInfo culture)
        {
            Type type = value.GetType();
            return value.Equals(Activator.CreateInstance(type));
        }
    }
}
