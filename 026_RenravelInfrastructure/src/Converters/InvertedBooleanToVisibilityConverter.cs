/*
 * Inverts the framework's BooleanToVisibilityConverter. Convert negates the incoming bool before
 * delegating, and ConvertBack negates the bool the framework converter produces, so true maps to
 * whatever the framework gives for false.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        private readonly System.Windows.Controls.BooleanToVisibilityConverter _invertedBooleanToVisibilityConverter;

        public InvertedBooleanToVisibilityConverter()
        {
            _invertedBooleanToVisibilityConverter = new System.Windows.Controls.BooleanToVisibilityConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool input becomes null after the as-cast and stays null after
            // negation, so the framework converter sees null rather than false.
            var newValue = !(value as bool?);
            return _invertedBooleanToVisibilityConverter.Convert(newValue, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var originalValue = (_invertedBooleanToVisibilityConverter.ConvertBack(value, targetType, parameter, culture) as bool?);
            return !originalValue;
        }
    }
}
