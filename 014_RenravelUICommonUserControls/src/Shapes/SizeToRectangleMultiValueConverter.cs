/*
 * Builds a Rect anchored at the origin from a bound width and height.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class SizeToRectangleMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the width and values[1] the height; a binding that is not yet resolved
            // arrives as UnsetValue and counts as 0, and any other value must be a boxed double.
            var width = (double)(values[0] == DependencyProperty.UnsetValue ? 0d : values[0]);
            var height = (double)(values[1] == DependencyProperty.UnsetValue ? 0d : values[1]);

            // For 120 and 40 this gives Rect(0, 0, 120, 40); a negative width or height makes the
            // Rect constructor throw.
            return new Rect(0, 0, width, height);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
