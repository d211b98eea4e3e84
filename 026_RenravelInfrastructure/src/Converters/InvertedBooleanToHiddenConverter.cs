/*
 * Maps a bool to visibility with its sense flipped. Convert negates the input and hands it to
 * BooleanToHiddenConverter, and ConvertBack negates whatever that converter's ConvertBack returns.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    public class InvertedBooleanToHiddenConverter : IValueConverter
    {
        private readonly BooleanToHiddenConverter _invertedBooleanToVisibilityConverter;

        public InvertedBooleanToHiddenConverter()
        {
            _invertedBooleanToVisibilityConverter = new BooleanToHiddenConverter();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value becomes a null bool?, and the lifted negation of null stays
            // null, so the wrapped converter receives null rather than true or false.
            var newValue = !(value as bool?);
            return _invertedBooleanToVisibilityConverter.Convert(newValue, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var originalValue = (_invertedBooleanToVisibilityConverter.ConvertBack(value, targetType, parameter, culture) as bool?);
            // A null result from the wrapped converter, or a non-bool one, stays null after
            // negation.
            return !originalValue;
        }
    }
}
