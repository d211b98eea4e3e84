namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Converts a list of strings to a comma-separated string.
    /// </summary>
    [ValueConversion(typeof(List<string>), typeof(string))]
    public class CommaSeparatedListConverter : IValueConverter
    {
        /// <summary>
        /// Gets called when a value should be converted.
        /// </summary>
        /// <param name="value">Incoming value to convert from.</param>
        /// <param name="targetType">Target type to be converted to.</param>
        /// <param name="parameter">Parameter of the convertion.</param>
        /// <param name="culture">The culture information for the convertion.</param>
        /// <returns>The converted value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a string target is accepted. Binding this to a non-string property throws at
            // bind time.
            if (targetType != typeof(string))
            {
                throw new InvalidOperationException("The target must be a String");
            }

            if (value != null)
            {
                var list = (IEnumerable<string>)value;

                // For example, the list ["a", "b", "c"] becomes "a, b, c".
                return string.Join(", ", list.ToArray());
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets called when a value should be converted back to its original type.
        /// </summary>
        /// <param name="value">Incoming value to convert from.</param>
        /// <param name="targetType">Target type to be converted back to.</param>
        /// <param name="parameter">Parameter of the convertion.</param>
        /// <param name="culture">The culture information for the convertion.</param>
        /// <returns>The converted value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string[]) && targetType != typeof(IEnumerable<string>))
            {
                throw new InvalidOperationException("The target must be a String array or a String enumerable");
            }

            var text = (string)value;

            if (!text.IsEmpty())
            {
                // Splits on the comma alone, so spaces are kept: "a, b" gives "a" and " b".
                // Converting back is not an exact inverse of Convert. The resulting string array
                // satisfies both accepted target types.
                return text.Split(',');
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
