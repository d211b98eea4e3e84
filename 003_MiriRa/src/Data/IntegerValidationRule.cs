using System;
using System.Globalization;
using System.Windows.Controls;
using Renravel.Common;

namespace MiriRa.Data
{
    /// <summary>
    /// A <see cref="ValidationRule" /> that verifies integer data
    /// </summary>
    public class IntegerValidationRule : ValidationRule
    {
        /// <summary>
        /// When overridden in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="cultureInfo"> The culture to use in this rule. </param>
        /// <param name="value"> The value from the binding target to check. </param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult" /> object.
        /// </returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Logs any unexpected failure with the value being checked, then rethrows so the
            // binding still sees the exception.
            try
            {
                // A null value counts as valid, so an unset field is never flagged by this rule.
                if (value == null)
                {
                    return ValidationResult.ValidResult;
                }

                string valueString = Convert.ToString(value);
                // Empty text is also accepted. Only non-empty text that does not parse is
                // rejected.
                if (string.IsNullOrEmpty(valueString))
                {
                    return ValidationResult.ValidResult;
                }

                // Only whole numbers in the Int32 range pass. For example, "1.5" fails, and so
                // does "2147483648". Parsing uses the thread's current culture, not the
                // cultureInfo argument.
                if (int.TryParse(valueString, out _))
                {
                    return ValidationResult.ValidResult;
                }

                return new ValidationResult(false, $"Value [{valueString}] must be an integer");
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "validating the value [{0}] is an integer", value);
                throw;
            }
        }
    }
}
