/*
 * A multi-binding converter that yields true when any bound value is true, one way only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    public sealed class OrBooleanConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var hasUnsetValues = false;
            foreach (var v in values)
            {
                // Unset inputs are noted rather than cast to bool.
                if (v == DependencyProperty.UnsetValue)
                {
                    hasUnsetValues = true;
                }
                else if ((bool)v)
                {
                    // A true input wins even if other inputs are unset.
                    return true;
                }
            }
            
            // With no true input, an unset one yields UnsetValue so the target falls back; an
            // empty array gives false.
            return hasUnsetValues ? DependencyProperty.UnsetValue : false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Converter function not defined.");
        }
    }
}
