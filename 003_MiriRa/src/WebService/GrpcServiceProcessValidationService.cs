/*
 * Checks a gRPC service process definition and returns its validation results, which is an empty
 * list when nothing is wrong. Validate first checks six required properties, each picked out by a
 * lambda expression, then checks the data type of every input and output parameter. A required
 * property fails when it is null, or when it is a string that IsEmpty reports as empty; each
 * failure adds an error that names the property. A parameter whose type is an
 * InvalidTypeDefinition adds an error if it is an input and a warning if it is an output. Any
 * exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

using Renravel.Common;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using Renravel.Common.Utility;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
    public class GrpcServiceProcessValidationService : IModelValidationService<IGrpcServiceProcessDefinition>
    {
        /// <summary>
        /// Validates a service process model.
        /// </summary>
        /// <param name="serviceProcessDefinition">A service process definition.</param>
        /// <param name="operatingContext">The operating Context.</param>
        /// <returns>A list of validation results.</returns>
        /// <remarks>
        /// The service process is invalid if the:
        /// 1. service that it's trying to proxy for is not set,
        /// 2. target address for Http Web service or endpoint for WCF service is not set,
        /// 3. service method name is not set,
        /// 4. service namespace is not set,
        /// 4. webservice name is not set.
        /// </remarks>
        public IEnumerable<ValidationResult> Validate(IGrpcServiceProcessDefinition serviceProcessDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var validationResults = new List<ValidationResult>();

                // The lambdas are never invoked; each only marks a property, which is then read by
                // reflection. Missing-property errors come out in the order of these expressions.
                ValidateRequiredParameters(serviceProcessDefinition
                                         , validationResults
                                         , service => service.ServiceReference
                                         , service => service.DefaultAddress
                                         , service => service.Method
                                         , service => service.ServiceName
                                         , service => service.ServiceNamespace
                                         , service => service.GrpcServiceName);

                // Runs after the required checks, so parameter results follow the missing-property
                // errors in the list.
                ValidateInputAndOutputParameters(serviceProcessDefinition, validationResults);

                return validationResults;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "validating service process [{0}]", serviceProcessDefinition);
                throw;
            }
        }

        private void ValidateInputAndOutputParameters(IGrpcServiceProcessDefinition serviceProcessDefinition, List<ValidationResult> validationResults)
        {
            foreach (var parameter in serviceProcessDefinition.InputParameters)
            {
                // Passing true makes an invalid input type an error; outputs keep the default
                // false and give warnings.
                ValidateParameter(serviceProcessDefinition, parameter, "input", validationResults, true);
            }

            foreach (var parameter in serviceProcessDefinition.OutputParameters)
            {
                ValidateParameter(serviceProcessDefinition, parameter, "output", validationResults);
            }
        }

        private void ValidateParameter(IGrpcServiceProcessDefinition serviceProcessDefinition, GrpcServiceProcessParameter parameter, string direction, List<ValidationResult> validationResults,
                    bool isError = false)
        {
            // Only an InvalidTypeDefinition is flagged; any other data type adds nothing.
            if (parameter.DataType is InvalidTypeDefinition)
            {
                // For example, an input named CustomerId on process GetCustomer gives "The input
                // 'CustomerId' on 'GetCustomer' has an invalid type."
                var message = string.Format("The {0} '{1}' on '{2}' has an invalid type.", direction
                        , parameter.Name
                        , serviceProcessDefinition.Name);

                ValidationResult result =
                            isError
                            ? ValidationResult.CreateError(serviceProcessDefinition, message)
                            : ValidationResult.CreateWarning(serviceProcessDefinition, message);

                validationResults.Add(result);
            }
        }

        private void ValidateRequiredParameters(IGrpcServiceProcessDefinition serviceProcessDefinition, List<ValidationResult> validationResults, params System.Linq.Expressions.Expression<Func<IGrpcServiceProcessDefinition, object>>[] expressions)
        {
            foreach (Expression<Func<IGrpcServiceProcessDefinition, object>> expression in expressions)
            {
                PropertyInfo propInfo = PropertyUtil.GetPropertyInfo(expression);
                // The property is read from the definition by reflection with no index arguments,
                // so only plain, non-indexed properties fit here.
                var value = propInfo.GetValue(serviceProcessDefinition, null);

                // && binds tighter than ||, so the test is (string and empty) or null. A null
                // string fails on either side, and a non-string property fails only when it is
                // null.
                if (propInfo.PropertyType == typeof(string) && Convert.ToString(value).IsEmpty()
                    || value == null)
                {
                    // For example, an empty Method on process GetCustomer gives the error "The
                    // 'Method' on 'GetCustomer' is missing."
                    var result = ValidationResult.CreateError(serviceProcessDefinition
                                , string.Format("The '{0}' on '{1}' is missing."
                                    , propInfo.Name
                                    , serviceProcessDefinition.Name));
                    validationResults.Add(result);
                }
            }
        }
    }
}
