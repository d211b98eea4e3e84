/*
 * Reduces a Brush to one Color; ConvertBack is left to the base class, which throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(Brush), typeof(Color))]
    public class BrushToColorConverter : ValueConverter<Brush, Color>
    {
        public override Color Convert(Brush value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is SolidColorBrush solidBrush)
            {
                return solidBrush.Color;
            }
            else if (value is GradientBrush gradientBrush && gradientBrush.GradientStops.Count > 0)
            {
                // A gradient reports its first stop, so a red-to-blue gradient yields red.
                return gradientBrush.GradientStops[0].Color;
            }
            else if (value != null)
            {
                // Other non-null brushes, including a gradient with no stops, throw here; null
                // gives Transparent.
                throw new ArgumentException("Brush is not convertible to a Color.", nameof(value));
            }

            return Colors.Transparent;
        }
    }
}
