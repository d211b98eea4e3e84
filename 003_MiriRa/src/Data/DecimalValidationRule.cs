namespace MiriRa.Data
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;

    using Renravel.Common;

    /// <summary>
    /// Validates a decimal.
    /// </summary>
    public class DecimalValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates that a given value is a decimal.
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
                // A null value is valid, so a blank field passes.
                if (value == null)
                    return ValidationResult.ValidResult; //Excel decimal is null string

                // The cultureInfo argument is not used; the conversion and the parse both follow
                // the current thread culture.
                var valueString = Convert.ToString(value);

                if (string.IsNullOrEmpty(valueString))
                    return ValidationResult.ValidResult; //Excel decimal is null string

                // Only parseability is checked; grouping separators may be accepted under the
                // default number styles.
                if (decimal.TryParse(valueString, out _))
                {
                    return ValidationResult.ValidResult;
                }

                return new ValidationResult(false, $"Value [{valueString}] must be a decimal");
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating the value [{0}] is a decimal", value);
                throw;
            }
        }
    }
}
