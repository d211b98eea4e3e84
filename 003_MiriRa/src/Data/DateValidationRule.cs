namespace MiriRa.Data
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    using Renravel.Common;

    /// <summary>
    /// Validates a date.
    /// </summary>
    public class DateValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates that a given value is a date.
        /// </summary>
        /// <param name="value">
        /// The value to check for validity.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture information.
        /// </param>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // A null value is valid, so an empty cell passes.
                if (value == null)
                    return ValidationResult.ValidResult; //Excel date is null string

                // The value is converted with the current culture, not the cultureInfo argument,
                // and so is the parse below.
                var valueString = Convert.ToString(value);

                if (string.IsNullOrEmpty(valueString))
                    return ValidationResult.ValidResult; //Excel date is null string

                // Only parseability is checked; the parsed date is discarded.
                if (DateTime.TryParse(valueString, out _))
                {
                    return ValidationResult.ValidResult;
                }

                return new ValidationResult(false, $"Value [{valueString}] must be a date");
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating the value [{0}] is a date", value);
                throw;
            }
        }
    }
}
