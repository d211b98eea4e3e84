/*
 * Turns an enum-valued binding into a Visibility by chaining two converters. The value and
 * parameter go first through EnumToBooleanConverter, and its result then goes through the
 * framework's BooleanToVisibilityConverter. ConvertBack runs the same chain in reverse, and both
 * stages receive the same parameter in each direction.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Controls;

    public class EnumToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        private readonly System.Windows.Controls.BooleanToVisibilityConverter _booleanToVisibilityConverter;
        private readonly EnumToBooleanConverter _enumToBooleanConverter;

        public EnumToVisibilityConverter()
            : base()
        {
            _enumToBooleanConverter = new EnumToBooleanConverter();
            _booleanToVisibilityConverter = new System.Windows.Controls.BooleanToVisibilityConverter();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = _enumToBooleanConverter.Convert(value, targetType, parameter, culture);
            return _booleanToVisibilityConverter.Convert(result, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The order is reversed on purpose: the Visibility must become a bool before the enum
            // stage can map it back to a value.
            var result = _booleanToVisibilityConverter.ConvertBack(value, targetType, parameter, culture);
            return _enumToBooleanConverter.ConvertBack(result, targetType, parameter, culture);
        }
    }
}
