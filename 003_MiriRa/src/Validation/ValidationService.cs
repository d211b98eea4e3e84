/*
 * Runs one full validation pass and returns every finding sorted. Project-level results are
 * collected first; then, for each model kind, the definitions are fetched from that kind's
 * definition service and each one is checked by a fresh validator through ForEachParallel, all
 * adding to one ConcurrentBag. A failure while validating a single model is logged and recorded as
 * an error result, so the pass continues; any other exception is logged and rethrown.
 */
namespace MiriRa.Validation
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using BoundedContext;
    using Common;
    using Entity;
    using ExternalService;
    using Renravel.Common;
    using Process;
    using Project;
    using View;
    using WebService;

    public class ValidationService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Collections.Generic.IEnumerable<ValidationResult> Validate(IOperatingContext operatingContext)
        {
            try
            {
                // A ConcurrentBag allows concurrent adds from the ForEachParallel callbacks; it
                // keeps no order, which is why the results are sorted before returning.
                ConcurrentBag<ValidationResult> results = new ConcurrentBag<ValidationResult>();

                foreach (ValidationResult result in ProjectDefinitionService.Current.Validate(operatingContext))
                {
                    results.Add(result);
                }

                Validate<IEntityDefinition, EntityValidationService>(EntityDefinitionService.Current, operatingContext, results);
                Validate<IExternalProcessDefinition, ExternalProcessValidationService>(ExternalProcessDefinitionService.Current, operatingContext, results);
                Validate<IProcessDefinition, ProcessValidationService>(ProcessDefinitionService.Current, operatingContext, results);
                Validate<IViewElementDefinition, ViewElementValidationService>(ViewElementDefinitionService.Current, operatingContext, results);
                Validate<IViewElementPackDefinition, ViewElementPackValidationService>(ViewElementPackDefinitionService.Current, operatingContext, results);
                Validate<ISoapServiceProcessDefinition, SoapServiceProcessValidationService>(SoapServiceProcessDefinitionService.Current, operatingContext, results);
                Validate<IRestServiceProcessDefinition, RestServiceProcessValidationService>(RestServiceProcessDefinitionService.Current, operatingContext, results);
                Validate<IGrpcServiceProcessDefinition, GrpcServiceProcessValidationService>(GrpcServiceProcessDefinitionService.Current, operatingContext, results);

                // OrderBy is deferred, so the sort runs when the caller enumerates, outside this
                // try block, and errors raised then are not logged here. A missing definition or
                // null namespace sorts as an empty string, ahead of named ones.
                return results.OrderBy(validationResult => validationResult.AffectedModelDefinition == null ? string.Empty : Convert.ToString(validationResult.AffectedModelDefinition.Namespace))
                    .ThenBy(validationResult => validationResult.ModelName)
                    .ThenBy(validationResult => validationResult.Message);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "performing validation");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Validate<TModelDefinition, TModelValidationService>(IModelDefinitionService modelDefinitionService, IOperatingContext operatingContext, ConcurrentBag<ValidationResult> validationResultBag)
            where TModelDefinition : IModelDefinition
            where TModelValidationService : IModelValidationService<TModelDefinition>, new()
        {
            // A new validator is created for each model, so no instance is shared between parallel
            // callbacks. A definition that is not a TModelDefinition makes Cast throw, and that
            // exception reaches the outer catch in Validate rather than the per-model catch.
            modelDefinitionService.RetrieveDefinitions(operatingContext).Cast<TModelDefinition>().ForEachParallel(model => Validate<TModelDefinition>(new TModelValidationService(), model, operatingContext, validationResultBag));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Validate<TModelDefinition>(IModelValidationService<TModelDefinition> modelValidationService, TModelDefinition modelDefinition, IOperatingContext operatingContext, ConcurrentBag<ValidationResult> validationResultBag)
            where TModelDefinition : IModelDefinition
        {
            try
            {
                foreach (ValidationResult result in modelValidationService.Validate(modelDefinition, operatingContext))
                {
                    validationResultBag.Add(result);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "validating [{0}]", modelDefinition);
                // The model is recorded as an error whose message names its ModelType and its
                // ToString text, so the failure appears in the results list.
                validationResultBag.Add(new ValidationResult(modelDefinition, ValidationSeverity.Error, string.Format("Renravel Studio failed while validating {0} [{1}]", modelDefinition.ModelType, modelDefinition)));
            }
        }
    }
}
