/*
 * Reports whether a ListViewItem, passed in as the converter parameter, holds the last visible
 * UIElement in its owning ListView. The bound value is ignored, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.Runtime.CompilerServices;

namespace Renravel.UI.Common.UserControls
{
    public class IsLastItemConverter : IValueConverter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ListViewItem item = (ListViewItem)parameter;

            if (item != null)
            {
                // Only items that are themselves visible UIElements count, so collapsed rows and
                // plain data items are left out when finding the last one.
                List<UIElement> descendants = ((ListView)ItemsControl.ItemsControlFromItemContainer(item)).Items.OfType<UIElement>().Where((c) => c.Visibility == Visibility.Visible).ToList();

                if (descendants.Count > 0)
                {
                    int index = descendants.IndexOf(item.Content as UIElement);
                    // With three visible elements and the content at index 2, 3 - 1 == 2 gives
                    // true. Content that is not in the list gives -1 and so false.
                    return descendants.Count - 1 == index;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
