/*
 * Decides which model definitions and model resources a usage search looks at. The public filters
 * keep the items for which InScope holds. InScope switches on the declared model or resource type,
 * casts to the matching interface and calls a protected overload. Each overload returns true here,
 * so the base admits everything. A subclass narrows the search by overriding only the kinds it
 * restricts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public abstract class UsageSearchScope : IUsageSearchScope
    {
        public IEnumerable<IModelDefinition> FilterModelsForInclusion(IEnumerable<IModelDefinition> allModelDefinitions)
        {
            try
            {
                // Where is deferred: InScope runs only when the caller enumerates the result,
                // after this method has returned. This try therefore sees only errors raised while
                // building the query, such as a null input sequence.
                return allModelDefinitions.Where(InScope);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering models for inclusion");
                throw;
            }
        }

        /// <summary>
        /// This uses the same deferred filtering as for definitions, applied to resources through
        /// the resource overload of InScope.
        /// </summary>
        public IEnumerable<IModelDefinitionResource> FilterModelResourcesForInclusion(IEnumerable<IModelDefinitionResource> allModelDefinitionResources)
        {
            try
            {
                return allModelDefinitionResources.Where(InScope);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering models for inclusion");
                throw;
            }
        }

        /// <summary>
        /// Each cast follows the ModelType value. A definition whose ModelType names one interface
        /// while its object does not implement that interface throws InvalidCastException.
        /// </summary>
        public bool InScope(IModelDefinition modelDefinition)
        {
            switch (modelDefinition.ModelType)
            {
                case ModelType.Process:
                    return InScope((IProcessDefinition)modelDefinition);
                case ModelType.Entity:
                    return InScope((IEntityDefinition)modelDefinition);
                case ModelType.SoapServiceProcess:
                    return InScope((ISoapServiceProcessDefinition)modelDefinition);
                // The service reference kinds have no overload for their own interface here. Each
                // of these calls therefore binds at compile time to the shown overload that
                // accepts that interface, and a subclass must override that overload to filter
                // them.
                case ModelType.ServiceReference:
                    return InScope((IRestServiceReferenceDefinition)modelDefinition);
                case ModelType.SoapServiceReference:
                    return InScope((ISoapServiceReferenceDefinition)modelDefinition);
                case ModelType.RestServiceProcess:
                    return InScope((IRestServiceProcessDefinition)modelDefinition);
                case ModelType.GrpcServiceReference:
                    return InScope((IGrpcServiceReferenceDefinition)modelDefinition);
                case ModelType.GrpcServiceProcess:
                    return InScope((IGrpcServiceProcessDefinition)modelDefinition);
                case ModelType.ExternalProcess:
                    return InScope((IExternalProcessDefinition)modelDefinition);
                case ModelType.ExternalReference:
                    return InScope((IExternalReferenceDefinition)modelDefinition);
                case ModelType.ViewElement:
                    return InScope((IViewElementDefinition)modelDefinition);
                case ModelType.View:
                    return InScope((IViewDefinition)modelDefinition);
                case ModelType.ViewElementPack:
                    return InScope((IViewElementPackDefinition)modelDefinition);
                case ModelType.Locale:
                    return InScope((ILocaleDefinition)modelDefinition);
                case ModelType.QueryService:
                    return InScope((IQueryServiceDefinition)modelDefinition);
                case ModelType.ViewElementCompatibility:
                    return InScope((IViewElementCompatibility)modelDefinition);
                case ModelType.DataTransfer:
                    return InScope((IDataTransferDefinition)modelDefinition);
                // Any model type without a case here throws ArgumentOutOfRangeException. The
                // exception reaches whoever is enumerating the filtered sequence when that item
                // comes up.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Resources are dispatched the same way as definitions, by ModelResourceType. Only service
        /// addresses and external reference resources are handled.
        /// </summary>
        public bool InScope(IModelDefinitionResource modelDefinitionResource)
        {
            switch (modelDefinitionResource.ModelResourceType)
            {
                case ModelResourceType.ServiceAddressDefinition:
                    return InScope((IServiceAddress)modelDefinitionResource);
                case ModelResourceType.ExternalReferenceResourceDefinition:
                    return InScope((IExternalReferenceResource)modelDefinitionResource);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each protected overload below returns true, so a kind is excluded only where a subclass
        /// overrides its overload. The public dispatchers are not virtual, so the type switch
        /// itself stays fixed.
        /// </summary>
        protected virtual bool InScope(ILocaleDefinition localeDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IQueryServiceDefinition queryServiceDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IViewElementCompatibility viewElementCompatibility)
        {
            return true;
        }

        protected virtual bool InScope(IProcessDefinition processDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IViewDefinition viewDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IEntityDefinition entityDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IViewElementDefinition viewElementDefinition)
        {
            return true;
        }

        protected virtual bool InScope(ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IGrpcServiceProcessDefinition serviceProcessDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IServiceReferenceDefinition serviceReferenceDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IDataTransferDefinition dataTransferDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IExternalProcessDefinition externalProcessDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IExternalReferenceDefinition externalReferenceDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IViewElementPackDefinition viewElementPackDefinition)
        {
            return true;
        }

        protected virtual bool InScope(IExternalReferenceResource externalReferenceResource)
        {
            return true;
        }

        protected virtual bool InScope(IServiceAddress serviceAddress)
        {
            return true;
        }
    }
}
