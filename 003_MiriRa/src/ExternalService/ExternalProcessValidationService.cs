/*
 * Checks an external process definition and collects every problem as an error result rather than
 * stopping at the first one. Validate first confirms that the external reference, namespace, class
 * name and method name are set, then checks the data type of each input and output parameter. Both
 * helpers append to one list created per call, which is returned to the caller. Any exception is
 * logged together with the definition and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.ExternalService
{
/// <summary>
/// Provides methods to validate an external process.
/// </summary>
public class ExternalProcessValidationService : IModelValidationService<IExternalProcessDefinition>
{
    /// <summary>
    /// Validates the specified external process definition.
    /// </summary>
    /// <param name="externalProcessDefinition">The external process definition.</param>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>The validation results.</returns>
    public IEnumerable<ValidationResult> Validate(IExternalProcessDefinition externalProcessDefinition, IOperatingContext operatingContext)
    {
        try
        {
            var validationResults = new List<ValidationResult>();
            // Each lambda names one property to check, and the order given here is the order in
            // which missing-value errors appear.
            ValidateMandatoryValues( externalProcessDefinition, validationResults, externalProcess => externalProcess.ExternalReference, externalProcess => externalProcess.ExternalNamespace, externalProcess => externalProcess.ExternalClassName, externalProcess => externalProcess.ExternalMethodName);
            ValidateParameters( externalProcessDefinition, validationResults );
            return validationResults;
        }
#pragma warning disable 168
        catch ( Exception exception )
#pragma warning restore 168
        {
            ExceptionLogger.LogException( exception, "validating service process [{0}]", externalProcessDefinition );
            // A bare throw rethrows the original exception with its stack trace intact after it
            // has been logged.
            throw;
        }
    }

    private void ValidateMandatoryValues( IExternalProcessDefinition externalProcess, List<ValidationResult> validationResults, params Expression<Func<IExternalProcessDefinition, object>>[] expressions )
    {
        foreach ( Expression<Func<IExternalProcessDefinition, object>> expression in expressions )
        {
            PropertyInfo propertyInfo = PropertyUtil.GetPropertyInfo( expression );
            // The value is read through reflection on the resolved property, so any property named
            // by a lambda can be checked the same way.
            object value = propertyInfo.GetValue( externalProcess, null );

            // A null value is always reported; a string value is also reported when IsEmpty holds
            // for it, so a name that fails that test on ExternalMethodName yields "The
            // 'ExternalMethodName' on 'X' is missing." for a process named X.
            if ( ( propertyInfo.PropertyType == typeof( string ) && Convert.ToString( value ).IsEmpty() ) || value == null )
            {
                var error = ValidationResult.CreateError( externalProcess, string.Format( "The '{0}' on '{1}' is missing.", propertyInfo.Name, externalProcess.Name ) );
                validationResults.Add( error );
            }
        }
    }

    private void ValidateParameters(IExternalProcessDefinition externalProcess, List<ValidationResult> validationResults)
    {
        // The word "input" or "output" is passed on so the message tells which list the bad
        // parameter came from.
        foreach (ExternalProcessParameter parameter in externalProcess.InputParameters)
        {
            CheckInvalidParameter( externalProcess, parameter, "input", validationResults );
        }

        foreach ( ExternalProcessParameter parameter in externalProcess.OutputParameters )
        {
            CheckInvalidParameter( externalProcess, parameter, "output", validationResults );
        }
    }

    private void CheckInvalidParameter(IExternalProcessDefinition externalProcess, ExternalProcessParameter parameter, string type, List<ValidationResult> validationResults)
    {
        // Only these two type-definition kinds count as invalid; a null DataType matches neither
        // test and is not reported.
        if (parameter.DataType is InvalidTypeDefinition || parameter.DataType is MissingTypeDefinition)
        {
            string message = string.Format("The {0} '{1}' on '{2}' has an invalid type.", type, parameter.Name, externalProcess.Name);
            var error = ValidationResult.CreateError(externalProcess, message);
            validationResults.Add(error);
        }
    }
}
}
