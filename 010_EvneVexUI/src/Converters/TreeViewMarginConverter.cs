/*
 * Computes a tree node's left indent from its depth: RootNodeLeftMargin plus Length for each level
 * below depth 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using EvneVex.UI.Controls;

using Thickness = System.Windows.Thickness;

namespace EvneVex.UI.Converters
{
    public class TreeViewMarginConverter : IValueConverter
    {
        public double RootNodeLeftMargin { get; set; }

        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must implement ITreeNodeViewModel, because a direct cast is used.
            var node = (ITreeNodeViewModel)value;
            // Depth 1 gets only the root margin; for example, depth 3 with Length 10 and a root
            // margin of 5 gives a left margin of 25.
            return node.Depth() == 1
                ? new Thickness(RootNodeLeftMargin, 0, 0, 0)
                : new Thickness(Length * (node.Depth() - 1) + RootNodeLeftMargin, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
