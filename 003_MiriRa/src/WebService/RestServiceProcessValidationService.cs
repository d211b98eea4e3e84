using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    /// <summary>
    /// Validates REST service process definitions: required settings must be present, inputs of
    /// invalid type are errors and outputs of invalid type are warnings.
    /// </summary>
    public class RestServiceProcessValidationService : IModelValidationService<IRestServiceProcessDefinition>
    {
        /// <summary>
        ///     Checks the given service process definition and returns validation results.
        /// </summary>
        /// <param name="serviceProcessDefinition">Service process definition to validate.</param>
        /// <param name="operatingContext">Operating context.</param>
        /// <returns>Validation results.</returns>
        public IEnumerable<ValidationResult> Validate(IRestServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Results are collected into a list so every missing setting and invalid type is
                // reported together rather than stopping at the first.
                var results = new List<ValidationResult>();
                // ReSharper disable once PossibleMultipleEnumeration
                ValidateNonEmptyProperties(serviceProcessDefinition, results,
                    service => service.ServiceReference, service => service.RestCategory, service => service.HttpMethod, service => service.Path, service => service.MethodName);

                // Parameter checks run even when required settings are missing, so both kinds of
                // result can appear in one pass.
                ValidateParameters(serviceProcessDefinition, results);

                // ReSharper disable once PossibleMultipleEnumeration
                return results;
            }
            catch (Exception exception)
            {
                // The failure is logged with the definition, then rethrown unchanged so the caller
                // still sees the original exception.
                ExceptionLogger.LogException(exception, "validating service process [{0}]", serviceProcessDefinition);
                throw;
            }
        }

        /// <summary>
        ///     Ensures that all inputs and outputs' types are valid.
        /// </summary>
        /// <param name="definition">Process to check.</param>
        /// <param name="results">Validation results collection.</param>
        private void ValidateParameters(IRestServiceProcessDefinition definition, List<ValidationResult> results)
        {
            // All declared inputs are checked, not just the valid ones, so every invalid type gets
            // a result.
            foreach (RestServiceProcessParameter parameter in definition.InputParameters)
            {
                CheckForInvalidType(definition, parameter, "input", results, true);
            }

            foreach (RestServiceProcessParameter parameter in definition.OutputParameters)
            {
                CheckForInvalidType(definition, parameter, "output", results, false);
            }
        }

        /// <summary>
        ///     Checks the parameter's type definition to ensure that it is valid. If it is invalid, the provided list of validation
        ///     resut is populate with an error. The <paramref name="asError"/> parameter determines if this is an error or a warning message.
        /// </summary>
        /// <param name="definition">Process containing the parameter to check.</param>
        /// <param name="parameter">Parameter to validate.</param>
        /// <param name="parameterTypeName">The parameter type name to display if a validation result is added to the list of validation results.</param>
        /// <param name="results">Validation results collection.</param>
        /// <param name="asError">Marks the invalid type as an error if true, else as a warning.</param>
        private void CheckForInvalidType(IRestServiceProcessDefinition definition, RestServiceProcessParameter parameter, string parameterTypeName, List<ValidationResult> results, bool asError)
        {
            // Only an InvalidTypeDefinition is reported; a null DataType simply fails this check
            // and adds nothing.
            if (parameter.DataType is InvalidTypeDefinition)
            {
                string message = $"The {parameterTypeName} '{parameter.Name}' on '{definition.Name}' has an invalid type.";

                // Inputs are passed with asError true and outputs with false, so an invalid output
                // type never blocks the definition alone.
                ValidationResult result = asError ? ValidationResult.CreateError(definition, message) : ValidationResult.CreateWarning(definition, message);
                results.Add(result);
            }
        }

        /// <summary>
        ///     Validates that all non-empty properties are populated.
        /// </summary>
        /// <param name="definition">Process definition to check.</param>
        /// <param name="results">Validation results collection.</param>
        /// <param name="expressions">Extractors for extracting the property values from the process definition.</param>
        private void ValidateNonEmptyProperties(
            IRestServiceProcessDefinition definition,
            List<ValidationResult> results,
            params Expression<Func<IRestServiceProcessDefinition, object>>[] expressions)
        {
            foreach (var expression in expressions)
            {
                // Each expression must select a property directly, because its value is read by
                // reflection from the resolved property.
                PropertyInfo property = PropertyUtil.GetPropertyInfo(expression);
                var value = property.GetValue(definition, null);

                // A string property counts as missing when null or empty; any other property type
                // counts as missing only when null, so a default value type such as zero passes.
                if ((property.PropertyType == typeof(string) && Convert.ToString(value).IsEmpty()) || value == null)
                {
                    // The error names the property itself, so the message reads the same whichever
                    // expression selected it.
                    var result = ValidationResult.CreateError(definition as IModelDefinition, $"The '{property.Name}' on '{definition.Name}' is missing.");

                    results.Add(result);
                }
            }
        }
    }
}
