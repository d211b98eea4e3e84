/*
 * Flips visibility one way: Visible becomes Collapsed, and both Hidden and Collapsed become
 * Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(Visibility), typeof(Visibility))]
    public class InverseVisibilityConverter : ValueConverter<Visibility, Visibility>
    {
        public override Visibility Convert(Visibility value, object parameter, System.Globalization.CultureInfo culture)
        {
            switch (value)
            {
                case Visibility.Visible:
                    // Inverting twice turns Hidden into Collapsed, not back into Hidden.
                    return Visibility.Collapsed;
                case Visibility.Hidden:
                case Visibility.Collapsed:
                    return Visibility.Visible;
                default:
                    // Only reached for integers cast to Visibility outside its three members.
                    throw new ArgumentException($"Unexpected value for {nameof(Visibility)} enumeration: {value}", nameof(value));
            }
        }
    }
}
