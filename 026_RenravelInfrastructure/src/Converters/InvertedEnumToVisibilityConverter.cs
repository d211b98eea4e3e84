/*
 * Follows the same two-stage chain as EnumToVisibilityConverter, but with the boolean stage
 * inverted. EnumToBooleanConverter produces a bool from the value and parameter, and
 * InvertedBooleanToVisibilityConverter negates it before mapping it to a Visibility.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Controls;
    using System.Windows;

    public class InvertedEnumToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        private readonly EnumToBooleanConverter _enumToBooleanConverter;
        private readonly InvertedBooleanToVisibilityConverter _invertedBooleanToVisibilityConverter;

        public InvertedEnumToVisibilityConverter()
            : base()
        {
            _invertedBooleanToVisibilityConverter = new InvertedBooleanToVisibilityConverter();
            _enumToBooleanConverter = new EnumToBooleanConverter();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = _enumToBooleanConverter.Convert(value, targetType, parameter, culture);
            // The inverting stage casts its input with as bool?, so any non-bool result from the
            // enum stage becomes null before negation.
            return _invertedBooleanToVisibilityConverter.Convert(result, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Here the Visibility becomes a negated bool first, and only then does the enum stage
            // map it back, using the same parameter.
            var result = _invertedBooleanToVisibilityConverter.ConvertBack(value, targetType, parameter, culture);
            return _enumToBooleanConverter.ConvertBack(result, targetType, parameter, culture);
        }
    }
}
