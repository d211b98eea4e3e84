/*
 * Enlarges a thickness by adding the Thickness given as parameter side by side; for example,
 * (1,2,3,4) plus (1,1,1,1) gives (2,3,4,5).
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Converters
{
    public class ThicknessAdjusterConverter : ValueConverter<Thickness, Thickness>
    {
        public override Thickness Convert(Thickness value, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be a Thickness, because a direct cast is used.
            var thickness = (Thickness)parameter;
            return new Thickness
            {
                Left = value.Left + thickness.Left,
                Right = value.Right + thickness.Right,
                Top = value.Top + thickness.Top,
                Bottom = value.Bottom + thickness.Bottom
            };
        }
    }
}
