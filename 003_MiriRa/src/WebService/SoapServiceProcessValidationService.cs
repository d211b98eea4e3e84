/*
 * Checks a SOAP service process definition and returns the problems found as a list of validation
 * results. Required properties are read through reflection from the selected property expressions.
 * Each one that is null, or is a string property that IsEmpty reports as empty, gives an error.
 * Then each input and output parameter whose data type is an InvalidTypeDefinition is reported: as
 * an error for inputs and as a warning for outputs. An empty list means no problem was found;
 * exceptions raised while checking are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    public class SoapServiceProcessValidationService : IModelValidationService<ISoapServiceProcessDefinition>
    {
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ValidationResult> Validate(ISoapServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var validationResults = new List<ValidationResult>();

                // The results follow the order of these selectors. ServiceReference is a
                // non-string property here, so only null counts as missing for it.
                ValidateNotNullProperties(serviceProcessDefinition, validationResults,
                service => service.ServiceReference,
                service => service.Action,
                service => service.ConfigurationName,
                service => service.DefaultAddress,
                service => service.Method,
                service => service.ReplyAction,
                service => service.ServiceName,
                service => service.ServiceNamespace,
                service => service.SoapVersion);

                // Parameter results are appended after any missing-property errors.
                ValidateParameters(serviceProcessDefinition, validationResults);

                return validationResults;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "validating service process [{0}]", serviceProcessDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateParameters(ISoapServiceProcessDefinition serviceProcessDefinition, List<ValidationResult> validationResults)
        {
            foreach (var parameter in serviceProcessDefinition.InputParameters)
            {
                // The last argument makes an invalid input type an error, while outputs pass false
                // and get only a warning.
                ValidateParameter(serviceProcessDefinition, parameter, "input", validationResults, true);
            }

            foreach (var item in serviceProcessDefinition.OutputParameters)
            {
                ValidateParameter(serviceProcessDefinition, item, "output", validationResults, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateParameter(ISoapServiceProcessDefinition serviceProcessDefinition, SoapServiceProcessParameter parameter, string parameterKind, List<ValidationResult> validationResults, bool isError)
        {
            // Only data types that are InvalidTypeDefinition instances are reported; a parameter
            // with a valid type adds nothing.
            if (parameter.DataType is InvalidTypeDefinition)
            {
                // For example: "The input 'customerId' on 'GetInvoice' has an invalid type."
                var message = string.Format("The {0} '{1}' on '{2}' has an invalid type.", parameterKind, parameter.Name, serviceProcessDefinition.Name);
                var result = isError ? ValidationResult.CreateError(serviceProcessDefinition, message) : ValidationResult.CreateWarning(serviceProcessDefinition, message);
                validationResults.Add(result);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateNotNullProperties(ISoapServiceProcessDefinition serviceProcessDefinition, List<ValidationResult> validationResults, params Expression<Func<ISoapServiceProcessDefinition, object>>[] expressions)
        {
            foreach (var expression in expressions)
            {
                // The expression only identifies the property; its value is then read by
                // reflection, and its declared name, such as SoapVersion, goes into the message.
                PropertyInfo propertyInfo = PropertyUtil.GetPropertyInfo(expression);
                var value = propertyInfo.GetValue(serviceProcessDefinition, null);

                // Because && binds tighter than ||, this reads as (string property and empty) or
                // null. A boxed value-type property is never null, so it is never reported. An
                // Action of "" yields "The 'Action' on 'GetInvoice' is missing."
                if (propertyInfo.PropertyType == typeof(string) && Convert.ToString(value).IsEmpty() || value == null)
                {
                    var item = ValidationResult.CreateError(serviceProcessDefinition, string.Format("The '{0}' on '{1}' is missing.", propertyInfo.Name, serviceProcessDefinition.Name));
                    validationResults.Add(item);
                }
            }
        }

        #endregion
    }
}
