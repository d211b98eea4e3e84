/*
 * Checks a view element definition and returns its problems as validation results. It reports a
 * missing model or missing base element, simple properties whose data type is missing, and web
 * config parameters that the default deployment environment leaves without a value. Validate joins
 * three iterator methods with Union, so no check runs until the caller enumerates the result, and
 * results that compare equal appear only once. The web config check reads the current default
 * deployment environment and applies only in an implementation project context.
 */
using Renravel.Common;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.View
{
    public class ViewElementValidationService : IModelValidationService<IViewElementDefinition>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Validation.ValidationResult> Validate(IViewElementDefinition viewElementDefinition, BoundedContext.IOperatingContext operatingContext)
        {
            try
            {
                return (ValidateMissingElement(viewElementDefinition))
                    .Union(ValidateForWebConfigParameters(viewElementDefinition, operatingContext))
                    .Union(ValidateForMissingElementsInProperties(viewElementDefinition, operatingContext));
            }
            catch (Exception ex)
            {
                // Logs the failure with the element as the format argument, then rethrows with the
                // original stack trace.
                ExceptionLogger.LogException(ex, "validating view element [{0}]", viewElementDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<Validation.ValidationResult> ValidateForMissingElementsInProperties(IViewElementDefinition viewElementDefinition, BoundedContext.IOperatingContext operatingContext)
        {
            // Yields one error per simple property with a missing data type, named by property, so
            // two such properties give two errors.
            foreach (var currentProperty in viewElementDefinition.Properties.SimpleProperties)
            {
                if (currentProperty.DataType.IsMissing())
                {
                    yield return Validation.ValidationResult.CreateMissingItemError(
                        viewElementDefinition,
                        String.Format("The view element associated with the property '{0}' is missing.", currentProperty.Name));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<Validation.ValidationResult> ValidateForWebConfigParameters(IViewElementDefinition viewElementDefinition, BoundedContext.IOperatingContext operatingContext)
        {
            // Both conditions must hold; for any other operating context or a non-provider element
            // this iterator yields nothing.
            if (operatingContext is BoundedContext.ImplementationProjectContext
                && viewElementDefinition.IsWebConfigParameterProvider)
            {
                var defaultDeploymentEnvironment = Deployment.DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
                // A null default environment or an empty parameter list also yields nothing, which
                // keeps the join from running against null.
                if (defaultDeploymentEnvironment != null
                    && defaultDeploymentEnvironment.ViewElementWebConfigParameters.IsNotEmpty())
                {
                    // The following is a join of the web config paramers in the deployment environment and the web config parameter in the view element.
                    var joinedSourceAndTargerWebConfigParameters = (
                        from viewElementWebConfigParameter in defaultDeploymentEnvironment.ViewElementWebConfigParameters
                        join webConfigParameter in viewElementDefinition.WebConfigParameters
                        on viewElementWebConfigParameter.UsedByViewElementId equals webConfigParameter.UsedByViewElementId
                        select new { VEWebConfigParameter = viewElementWebConfigParameter, ImplementationProjectWebConfigParameter = webConfigParameter } into t
                        where t.VEWebConfigParameter.ParameterName.Equals(t.ImplementationProjectWebConfigParameter.ParameterName)
                            && t.VEWebConfigParameter.ParameterValue.IsNullOrEmpty()
                        select t.VEWebConfigParameter);

                    // Each item is an environment parameter whose value is null or empty and whose
                    // UsedByViewElementId and ParameterName match one of the element's parameters.
                    // For example, an environment entry with id A, name "Url" and an empty value,
                    // matched by the element's own A/"Url" entry, yields one result, while a value
                    // of "x" yields none.
                    foreach (var parameter in joinedSourceAndTargerWebConfigParameters)
                    {
                        // The join guarantees a matching element parameter exists, so the lookup
                        // finds one; its IsValueRequired flag decides between an error and a
                        // warning for the same gap.
                        if (viewElementDefinition.WebConfigParameters.Find(p => p.UsedByViewElementId.Equals(parameter.UsedByViewElementId) && p.ParameterName.Equals(parameter.ParameterName)).IsValueRequired)
                        {
                            yield return Validation.ValidationResult.CreateMissingItemError(
                                viewElementDefinition,
                                String.Format("The view element '{0}' requires a value for the web config parameter '{1}'.", viewElementDefinition.DisplayName, parameter.ParameterName),
                                defaultDeploymentEnvironment,
                                true);
                        }
                        else
                        {
                            yield return Validation.ValidationResult.CreateWarning(
                                viewElementDefinition,
                                String.Format("The view element '{0}' may require a value for the web config parameter '{1}' for all features.", viewElementDefinition.DisplayName, parameter.ParameterName),
                                defaultDeploymentEnvironment,
                                true);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<Validation.ValidationResult> ValidateMissingElement(IViewElementDefinition viewElementDefinition)
        {
            if (viewElementDefinition.IsMissingModel)
            {
                // The Id is used in the message because a missing model may have nothing else to
                // show.
                yield return Validation.ValidationResult.CreateMissingItemError(viewElementDefinition, String.Format("The view element '{0}' is missing", viewElementDefinition.Id));
            }

            // This check is independent of the first, so one element can yield two errors; a null
            // BasedOn skips it.
            if (viewElementDefinition.BasedOn != null
                && viewElementDefinition.BasedOn.IsMissingModel)
            {
                yield return Validation.ValidationResult.CreateMissingItemError(
                    viewElementDefinition,
                    String.Format("The 'Based On' view element {0} of {1} is missing", viewElementDefinition.BasedOn.Id, viewElementDefinition.Name));
            }
        }
    }
}
