/*
 * Shortens a value's text for display by calling StringTrimmer.Trim, which cuts from the center
 * and inserts "...". ConvertBack always throws, because trimmed text cannot be restored.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;
    using Renravel.Infrastructure.Utility;

    public class StringTrimmerConverter : IValueConverter
    {
        public string Delimiter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int length = int.MaxValue;

            if (parameter != null)
            {
                // The parameter sets the length limit, and without one the limit is int.MaxValue.
                // A parameter that cannot be converted to an int throws here.
                length = System.Convert.ToInt32(parameter);
            }
            // Only the first character of Delimiter is used, and '.' takes its place when
            // Delimiter is null or empty.
            return Utility.StringTrimmer.Trim(System.Convert.ToString(value), length, string.IsNullOrEmpty(this.Delimiter) ? '.' : this.Delimiter[0], "...", false, Utility.TextTrimmingLocationType.Center);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back using string trimming");
        }
    }
}
