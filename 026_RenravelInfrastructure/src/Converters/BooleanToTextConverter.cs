namespace Renravel.Infrastructure.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Renravel.Common;

    /// <summary>
    /// Converts a boolean to and from a flag indicating whether the source text is the designated true value.
    /// </summary>
    public class BooleanToTextConverter : IValueConverter
    {
        /// <summary>
        /// The text representing a true flag value.
        /// </summary>
        private string trueText;

        /// <summary>
        /// The text representing a false flag value.
        /// </summary>
        private string falseText;

        /// <summary>
        /// Constructs a text to boolean conversion with a default text value for true and false.
        /// </summary>
        public BooleanToTextConverter()
        {
            // The default texts used when the converter is declared in XAML without arguments.
            this.TrueText = "Yes";
            this.FalseText = "No";
        }

        /// <summary>
        /// Constructs a text to boolean conversion with a designated text value for true and false.
        /// </summary>
        public BooleanToTextConverter(string trueText, string falseText)
        {
            this.TrueText = trueText;
            this.FalseText = falseText;
        }

        /// <summary>
        /// Gets or sets the setting for the text representing a true boolean value.
        /// </summary>
        public string TrueText
        {
            get
            {
                return this.trueText;
            }
            set
            {
                this.trueText = value;
            }
        }

        /// <summary>
        /// Gets or sets the setting for the text representing a false boolean value.
        /// </summary>
        public string FalseText
        {
            get
            {
                return this.falseText;
            }
            set
            {
                this.falseText = value;
            }
        }

        /// <summary>
        /// Converts a boolean value to a text based on the designated "true" text.
        /// </summary>
        /// <param name="value">The boolean value or null to convert.</param>
        /// <param name="targetType">The expected return type during databinding.</param>
        /// <param name="parameter">Optional parameters which will be ignored.</param>
        /// <param name="culture">The culture (ignored for boolean conversion).</param>
        /// <returns>The converted text as a string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try 
            {
                // A null source is shown as FalseText, so an unset nullable flag reads the same as
                // false.
                if (value == null)
                {
                    return this.FalseText;
                }
                return ((bool)value) ? this.TrueText : this.FalseText;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "converting from boolean to text");
                throw;
            }
        }

        /// <summary>
        /// Converts a text to a boolean value based on the designated "true" text.
        /// </summary>
        /// <param name="value">The text value to convert.</param>
        /// <param name="targetType">The expected return type during databinding.</param>
        /// <param name="parameter">Optional parameters which will be ignored.</param>
        /// <param name="culture">The culture (ignored for boolean conversion).</param>
        /// <returns>The converted boolean.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            { 
                // The comparison is exact and case-sensitive. With the default texts, "Yes" gives
                // true but "yes", "No" or any other text gives false.
                return (value == null) ? false : value.Equals(this.TrueText);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "converting from text to boolean");
                throw;
            }
        }
    }
}
