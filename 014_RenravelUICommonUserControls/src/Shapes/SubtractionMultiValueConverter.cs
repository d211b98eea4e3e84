/*
 * Subtracts every later bound value from the first one, for one-way multi-bindings.
 */
namespace Renravel.UI.Common.UserControls.Shapes
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    public class SubtractionMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Unresolved values count as 0 and the rest must be boxed doubles; [100, 20, 5] gives
            // 100 - 20 - 5 = 75, a single value comes back unchanged, and an empty array makes
            // Aggregate throw.
            return values.Select(value => (double)(value == DependencyProperty.UnsetValue ? 0d : value)).Aggregate((value1, value2) => value1 - value2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
