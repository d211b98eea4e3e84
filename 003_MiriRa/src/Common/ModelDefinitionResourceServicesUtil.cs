/*
 * Fans calls out over two model definition resource services, the service-address one and the
 * external-reference one, read from their Current instances each time Services is enumerated.
 * ForAll runs an action on each of them, FindModelResourceById stops at the first service that
 * knows an id, and RetrieveDefinitionResourcesForModelTypes merges the definitions of the services
 * whose type was requested. Those three methods log any exception with a description of the
 * operation and rethrow it unchanged.
 */
namespace MiriRa.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.ExternalService;
    using MiriRa.WebService;

    public static class ModelDefinitionResourceServicesUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ForAll(Action<IModelDefinitionResourceService> action)
        {
            try
            {
                // Services are visited in the order Services yields them. An exception from one
                // action ends the loop, so later services are not reached.
                foreach (var service in Services)
                {
                    action(service);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "performing an action for all model resource services");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IModelDefinitionResource FindModelResourceById(Identifier modelResourceId)
        {
            try
            {
                foreach (var service in Services)
                {
                    var modelResource = service.FindById(modelResourceId);
                    // The first non-null result wins, so a resource known to both services comes
                    // from the service-address service. Null is returned when neither service has
                    // it.
                    if (modelResource != null)
                    {
                        return modelResource;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding model resource for the id [{0}]", modelResourceId);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IModelDefinitionResource> RetrieveDefinitionResourcesForModelTypes(
            IOperatingContext operatingContext,
            params ModelResourceType[] modelResourceTypes)
        {
            try
            {
                Guard.EmptyArgument(modelResourceTypes, "modelResourceTypes");

                // This is a deferred LINQ query: services are filtered and their definitions
                // retrieved only when the caller enumerates the result. The definitions of each
                // matching service are concatenated in service order.
                return from service in Services
                       where modelResourceTypes.Contains(service.ModelResourceType)
                       from modelResource in service.RetrieveDefinitionResources(operatingContext)
                       select modelResource;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving model definitions for model types");
                throw;
            }
        }

        public static IEnumerable<IModelDefinitionResourceService> Services
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Current is read at enumeration time and not stored, so each enumeration sees
                // whichever instances are current at that moment.
                yield return ServiceAddressService.Current;
                yield return ExternalReferenceResourceService.Current;
            }
        }
    }
}
