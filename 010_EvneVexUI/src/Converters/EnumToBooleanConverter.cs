/*
 * Tells whether an enum value matches the converter parameter and, in reverse, writes the
 * parameter back when the target becomes true. Flags enums test for the parameter's bits; other
 * enums test equality.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    /// <summary>
    /// Converts a boolean source to an enum parameter-named source.
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumToBooleanConverter : ValueConverter<object, bool>
    {
        public override bool Convert(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // A null source matches only a null parameter.
                return parameter == null;
            }

            var enumObject = value as Enum;
            if (enumObject == null)
            {
                throw new ArgumentException("Value is not of the expected source type: Enum.");
            }

            if (enumObject.GetType().IsDefined(typeof(FlagsAttribute), false))
            {
                // For flags, a value of Read|Write with parameter Write gives true.
                var enumValue = (Enum)parameter;
                return enumObject.HasFlag(enumValue);
            }
            else
            {
                return value.Equals(parameter);
            }
        }

        public override object ConvertBack(bool value, object parameter, System.Globalization.CultureInfo culture)
        {
            // A false target returns Binding.DoNothing, leaving the source unchanged.
            return value ? parameter : Binding.DoNothing;
        }
    }
}
