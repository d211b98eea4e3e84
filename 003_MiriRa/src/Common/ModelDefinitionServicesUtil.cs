#region Imports

using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;

#endregion

namespace MiriRa.Common
{
    /// <summary>
    /// Utility class having utility functions to manage model definition services.
    /// </summary>
    public static class ModelDefinitionServicesUtil
    {
        #region Properties

        /// <summary>
        /// Returns an enumerator of model definition services.
        /// </summary>
        public static IEnumerable<IModelDefinitionService> Services
        {
            get
            {
                // The sequence is built anew on every enumeration, reading each service's Current
                // at that moment; callers that enumerate twice may see different instances if
                // Current changes.
                yield return EntityDefinitionService.Current;
                yield return QueryServiceDefinitionService.Current;
                yield return ViewElementDefinitionService.Current;
                yield return ViewElementPackDefinitionService.Current;
                yield return ViewDefinitionService.Current;
                yield return RestServiceReferenceDefinitionService.Current;
                yield return SoapServiceReferenceDefinitionService.Current;
                yield return GrpcServiceReferenceDefinitionService.Current;
                yield return ExternalReferenceDefinitionService.Current;
                yield return DataTransferDefinitionService.Current;
                yield return ProcessDefinitionService.Current;
                yield return SoapServiceProcessDefinitionService.Current;
                yield return RestServiceProcessDefinitionService.Current;
                yield return GrpcServiceProcessDefinitionService.Current;
                yield return LocaleDefinitionService.Current;
                yield return ViewElementCompatibilityService.Current;
                yield return ChangeHistoryService.Current;
                yield return ExternalProcessDefinitionService.Current;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the specified <paramref name="action"/> for the all available services.
        /// </summary>
        /// <param name="action">Action to perform.</param>
        public static void ForAll(Action<IModelDefinitionService> action)
        {
            try
            {
                // An exception from one action stops the loop, so services later in the list are
                // skipped; it is logged once and rethrown with its original stack.
                foreach (var service in Services)
                {
                    action(service);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "performing an action for all model services");
                throw;
            }
        }

        /// <summary>
        /// Performs the specified <paramref name="action"/> for the model definition services of the specified  <paramref name="modelType"/>.
        /// </summary>
        /// <param name="modelType">Type of model to get the services.</param>
        /// <param name="action">Action to perform.</param>
        public static void ForModelType(ModelType modelType, Action<IModelDefinitionService> action)
        {
            try
            {
                // Services whose ModelType differs are skipped; if none match, the action never
                // runs and nothing is logged.
                foreach (var service in Services.Where(service => service.ModelType == modelType))
                {
                    action(service);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "performing action for model of type [{0}]", modelType);
                throw;
            }
        }

        /// <summary>
        /// Finds model of the specified <paramref name="modelId"/>.
        /// </summary>
        /// <param name="modelId">Id of the model to find.</param>
        /// <returns>Found model or null, if not found.</returns>
        public static IModelDefinition FindModelById(this Identifier modelId)
        {
            try
            {
                // Services are asked in the order they are yielded and the first non-null hit
                // wins, so the order of the Services list decides which model is returned when two
                // services know the same id.
                foreach (var modelService in Services)
                {
                    var modelDefinition = modelService.FindById(modelId);

                    if (modelDefinition != null)
                    {
                        return modelDefinition;
                    }
                }

                // Null, not an exception, signals that no service knows the id.
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding model for the id [{0}]", modelId);
                throw;
            }
        }

        /// <summary>
        /// Finds model of the specified <paramref name="modelId"/> and <paramref name="modelType"/>.
        /// </summary>
        /// <param name="modelId">Id of the model to find.</param>
        /// <param name="modelType">Type of the model to find.</param>
        /// <returns>Found model or null, if not found.</returns>
        public static IModelDefinition FindModelById(this Identifier modelId, ModelType modelType)
        {
            try
            {
                // Only the first service whose ModelType matches is searched, so when several
                // services share a type the later ones are never asked for this id.
                var modelService = Services.FirstOrDefault(service => service.ModelType == modelType);

                if (modelService != null)
                {
                    return modelService.FindById(modelId);
                }
                else
                {
                    // No service handles this model type, which is treated like an unknown id
                    // rather than an error.
                    return null;
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding [{0}] for the id [{1}]", modelType, modelId);
                throw;
            }
        }

        /// <summary>
        /// Finds model defintion from the specified <paramref name="filePath"/>.
        /// </summary>
        /// <param name="filePath">File path where the model has been persisted.</param>
        /// <returns>Found model or null, if not found.</returns>
        public static IModelDefinition FindModelByFilePath(string filePath)
        {
            try
            {
                // Each service's whole model list is scanned before moving on, so the first
                // service in list order holding a matching path decides the result.
                foreach (var service in Services)
                {
                    // Every model is cast to IEditableComponent, so a model that does not
                    // implement it throws here and the search stops; paths are compared with
                    // ordinal, case-sensitive string equality.
                    var modelDefinitionEntity = service.Models.FirstOrDefault(currentModel => ((IEditableComponent)currentModel).PersistencePathDetails.GetPersistencePath() == filePath);

                    if (modelDefinitionEntity != null)
                    {
                        return modelDefinitionEntity;
                    }
                }
                
                // Reached when no service holds a model persisted at this path.
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding model for the file path [{0}]", filePath);
                throw;
            }
        }

        /// <summary>
        /// Retrieves definitions for the specified model <paramref name="modelTypes"/> and <paramref name="operatingContext"/>.
        /// </summary>
        /// <param name="operatingContext">Operating context for which the model definition are required.</param>
        /// <param name="modelTypes">List of model types to retrieve.</param>
        /// <remarks>
        /// Definitions will be retrieved from all services having matching model types.
        /// </remarks>
        /// <returns>List of model definitions for the specified model types.</returns>
        public static IEnumerable<IModelDefinition> RetrieveDefinitionsForModelTypes(IOperatingContext operatingContext, params ModelType[] modelTypes)
        {
            try
            {
                // An empty type list is rejected up front rather than yielding an empty sequence.
                Guard.EmptyArgument(modelTypes, nameof(modelTypes));

                // The query is deferred, so this try only covers the guard; errors raised while
                // the caller enumerates the result are not logged here.
                return Services
                        .Where(service => modelTypes.Contains(service.ModelType))
                        .SelectMany(service => service.RetrieveDefinitions(operatingContext));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving model definitions for model types");
                throw;
            }
        }
        #endregion
    }
}
