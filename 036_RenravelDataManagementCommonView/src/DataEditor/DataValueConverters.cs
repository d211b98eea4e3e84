/*
 * Converts between text and decimal or int values. Convert passes a value of the matching numeric
 * type through unchanged and turns anything else into null, while ConvertBack parses the entered
 * text and returns null for empty or unparseable input.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Renravel.DataManagement.Common.View.DataEditor
{
    public class DecimalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is decimal) 
            {
                return value;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast assumes the binding sends back a string; any other type would throw here.
            string text = (string)value;
            decimal result;
            // TryParse here uses the culture argument, so "1,5" is read with the same
            // separator as the shown value.
            if (!text.IsNullOrEmpty() && decimal.TryParse(text, NumberStyles.Number, culture, out result))
            {
                return result;
            }
            return null;
        }
    }

    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                return value;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (string)value;
            int result;
            // Unlike the decimal version, this ignores the culture argument and uses the current
            // culture's integer style, so "1,000" or an out-of-range "3000000000" fails and yields
            // null.
            if (!text.IsNullOrEmpty() && int.TryParse(text, out result))
            {
                return result;
            }
            return null;
        }
    }
}
