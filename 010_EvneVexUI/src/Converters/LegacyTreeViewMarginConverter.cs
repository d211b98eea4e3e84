/*
 * Indents a TreeViewItem by Length per tree level, counting its TreeViewItem ancestors in the
 * visual tree via GetDepth; for example, Length 19 at depth 2 gives a left margin of 38.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

using EvneVex.UI.Extensions;

using Thickness = System.Windows.Thickness;

namespace EvneVex.UI.Converters
{
    public class LegacyTreeViewMarginConverter : IValueConverter
    {
        public double Length { get; set; }

        public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            if ( value is TreeViewItem item )
                return new Thickness( Length * item.GetDepth(), 0, 0, 0 );

            // Anything that is not a TreeViewItem gets no margin.
            return new Thickness( 0 );
        }

        public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
