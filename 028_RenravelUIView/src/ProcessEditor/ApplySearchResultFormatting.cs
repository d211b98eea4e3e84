/*
 * Colors the quoted parts of a search result's usage text inside a TextBlock, reading the
 * ExpressionSearchResult from its DataContext once, when the behavior is attached; text without a
 * single quote is shown unchanged.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Renravel.UI.View.ProcessEditor
{
    public class ApplySearchResultFormatting : Behavior<TextBlock>
    {
		protected override void OnAttached()
		{
			base.OnAttached();
            string usage = ((ExpressionSearchResult)AssociatedObject.DataContext).Usage;
            if (usage.Contains("'"))
            {
                AssociatedObject.Text = null;
                // RemoveEmptyEntries drops the empty piece before a leading quote, so the first
                // piece is then quoted text.
                bool highlight = usage.StartsWith("'");
                foreach (string part in usage.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (highlight)
                    {
                        AssociatedObject.Inlines.Add(new Run(part) { Foreground = Brush(0, 160, 168) });
                    }
                    else
                    {
                        AssociatedObject.Inlines.Add(part);
                    }
                    // Example: "uses 'X' here" gives "uses " plain, "X" colored, " here" plain.
                    highlight = !highlight;
                }
            }
            else
            {
                AssociatedObject.Text = usage;
            }
        }

        private Brush Brush(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush();
            brush.Color = System.Windows.Media.Color.FromRgb(r, g, b);
            return brush;
        }
    }
}
