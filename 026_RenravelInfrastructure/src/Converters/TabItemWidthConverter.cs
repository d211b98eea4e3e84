/*
 * Computes a tab header's width from a multi-binding. The first value is the TabControl and the
 * third is the TabItem being sized; the second value is never read. With fewer than five tabs each
 * tab gets a fifth of the width; otherwise the width is split evenly and the last tab also takes
 * the remainder.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;
    using System.Windows.Controls;

    public class TabItemWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // NaN is returned when the first value is not a TabControl, which leaves the width to
            // layout.
            double width = double.NaN;
            var tabControl = values[0] as TabControl;

            if (tabControl != null)
            {

                if (tabControl.Items.Count < 5)
                {
                    width = tabControl.ActualWidth / 5; // fewer than 5 tabs each get 1/5 width
                }
                else
                {
                    // The last tab is recognised by its Header being the same object as the final
                    // entry in Items.
                    if (((TabItem)values[2]).Header == tabControl.Items[tabControl.Items.Count - 1])
                    {
                        // make sure the last item fills the rest of the width
                        width = tabControl.ActualWidth / tabControl.Items.Count + tabControl.ActualWidth % tabControl.Items.Count;
                    }
                    else
                    {
                        // all other tabs divide the same
                        width = tabControl.ActualWidth / tabControl.Items.Count;
                    }

                    // Widths at or below 1 become 0, and the rest are truncated to whole units.
                    // This step is skipped for fewer than five tabs, so those widths stay
                    // fractional.
                    width = width <= 1 ? 0 : (int)width;
                }
            }

            return width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
