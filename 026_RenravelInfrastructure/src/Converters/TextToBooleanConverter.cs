/*
 * Maps between two configured strings and bool. Convert returns true only when the value equals
 * TrueText, and ConvertBack picks TrueText or FalseText from a bool. Both directions log any
 * exception through ExceptionLogger and rethrow it, so the binding still sees the failure.
 */
namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Globalization;
    using Renravel.Common;

    public class TextToBooleanConverter : IValueConverter
    {
        public string TrueText { get; private set; }

        public string FalseText { get; private set; }

        /// <summary>
        /// The texts are set only here, and the private setters keep them fixed after construction.
        /// </summary>
        public TextToBooleanConverter(string trueText, string falseText)
        {
            this.TrueText = trueText;
            this.FalseText = falseText;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The comparison is ordinal and case-sensitive, so "true" does not match "True".
                // Any value that matches neither text also gives false; null gives false too,
                // unless TrueText is itself null.
                if (object.Equals(value, this.TrueText))
                {
                    return true;
                }
                else if (object.Equals(value, this.FalseText))
                {
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "converting from text to boolean");
                throw;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                string result = null;

                if (value != null)
                {
                    // Convert.ToBoolean accepts bools and strings such as "True", while text like
                    // "yes" throws a FormatException that is logged and rethrown. A null value
                    // yields a null string.
                    result = System.Convert.ToBoolean(value) ? this.TrueText : this.FalseText;
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "converting from boolean to text");
                throw;
            }
        }
    }
}
