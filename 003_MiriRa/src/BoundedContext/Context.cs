/*
 * Decides which model definitions and resources belong to a bounded context. Derived classes
 * answer one abstract CanInclude question per definition kind, and the shared Filter methods apply
 * those answers to sequences through LINQ Where. Two concrete CanInclude methods take the general
 * IModelDefinition and IModelDefinitionResource, read the type tag, and cast to the specific
 * interface so that the matching abstract check decides. Each public method except Equals and
 * GetHashCode wraps its work in a try block that logs the exception with the concrete context's
 * type name and rethrows it. Equality is by concrete type, so any two instances of one derived
 * class count as the same context.
 */
using Renravel.Common;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
    /// <summary>
    /// Equality ignores fields. Two instances of one derived class that answer CanInclude
    /// differently still compare equal and share a hash code, so a dictionary or set keyed by
    /// context cannot tell them apart.
    /// </summary>
    public abstract class Context : IOperatingContext
    {
        /// <summary>
        /// Each abstract check returns true when the given item belongs to this context. Filter
        /// passes these as method groups, so C# overload resolution picks the check whose parameter
        /// type matches the sequence's element type.
        /// </summary>
        public abstract bool CanInclude(IEntityDefinition entityDefinition);
        public abstract bool CanInclude(ITypeDefinition typeDefinition);
        public abstract bool CanInclude(ThemeResource themeResource);
        public abstract bool CanInclude(IProcessDefinition processDefinition);
        public abstract bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition);
        public abstract bool CanInclude(IExternalProcessDefinition externalProcessDefinition);
        public abstract bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition);
        public abstract bool CanInclude(IExternalReferenceResource externalReferenceResource);
        public abstract bool CanInclude(IServiceAddress serviceAddress);
        public abstract bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition);
        public abstract bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition);
        public abstract bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition);
        public abstract bool CanInclude(ILocaleDefinition localeDefinition);
        public abstract bool CanInclude(IChangeLog changeLog);
        public abstract bool CanInclude(IViewElementCompatibility viewElementCompatibility);
        public abstract bool CanInclude(IQueryServiceDefinition queryService);
        public abstract bool CanInclude(IDataTransferDefinition dataTransfer);

        /// <summary>
        /// The view checks are reached from CanInclude(IModelDefinition) when ModelType is View,
        /// ViewElement or ViewElementPack, or by calling them directly.
        /// </summary>
        public abstract bool CanInclude(IViewElementDefinition viewElementDefinition);
        public abstract bool CanInclude(IViewDefinition viewDefinition);
        public abstract bool CanInclude(IViewElementPackDefinition viewElementPackDefinition);

        /// <summary>
        /// NoInlining keeps each of these methods in its own stack frame, so it appears by name in
        /// stack traces and is not folded into a caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> Filter(IEnumerable<IEntityDefinition> entityDefinitions)
        {
            // Where is deferred, so this try block covers only building the query. It catches
            // failures such as ArgumentNullException for a null source, but not exceptions thrown
            // by CanInclude while the caller later enumerates the result.
            try
            {
                // The method group binds to the IEntityDefinition overload. The checks run on each
                // enumeration, so enumerating the result twice calls CanInclude twice per element.
                return entityDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                // GetType() returns the runtime type, so the logged message names the derived
                // context, not this base class.
                ExceptionLogger.LogException(exception, "filtering entities in context {0}", GetType().FullName);
                // A bare throw rethrows the same exception object with its original stack trace
                // after logging.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ISoapServiceProcessDefinition> Filter(IEnumerable<ISoapServiceProcessDefinition> serviceProcessDefinitions)
        {
            try
            {
                // Element type ISoapServiceProcessDefinition selects the SOAP process check. The
                // REST and gRPC filters below bind to their own checks in the same way.
                return serviceProcessDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering service processes in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IRestServiceProcessDefinition> Filter(IEnumerable<IRestServiceProcessDefinition> restServiceProcessDefinitions)
        {
            try
            {
                return restServiceProcessDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering REST service processes in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IGrpcServiceProcessDefinition> Filter(IEnumerable<IGrpcServiceProcessDefinition> grpcServiceProcessDefinitions)
        {
            try
            {
                return grpcServiceProcessDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering gRPC service processes in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ITypeDefinition> Filter(IEnumerable<ITypeDefinition> typeDefinitions)
        {
            try
            {
                // Type definitions have no case in the ModelType switch, so within this class they
                // reach their check only through this Filter or a direct call.
                return typeDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering types in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ThemeResource> Filter(IEnumerable<ThemeResource> themeResources)
        {
            try
            {
                // ThemeResource also has no case in either type switch, so it is judged only here
                // or by a direct call.
                return themeResources.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering processes in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IProcessDefinition> Filter(IEnumerable<IProcessDefinition> processDefinitions)
        {
            try
            {
                return processDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering processes in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IExternalProcessDefinition> Filter(IEnumerable<IExternalProcessDefinition> externalProcessDefinitions)
        {
            try
            {
                return externalProcessDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering external processes in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IDataTransferDefinition> Filter(IEnumerable<IDataTransferDefinition> dataTransferDefinitions)
        {
            try
            {
                return dataTransferDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering data transfers in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IExternalReferenceDefinition> Filter(IEnumerable<IExternalReferenceDefinition> externalReferenceDefinitions)
        {
            try
            {
                return externalReferenceDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering external references in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IServiceReferenceDefinition> Filter(IEnumerable<IServiceReferenceDefinition> serviceReferenceDefinitions)
        {
            try
            {
                return serviceReferenceDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering service references in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IExternalReferenceResource> Filter(IEnumerable<IExternalReferenceResource> externalReferenceResources)
        {
            try
            {
                // External reference resources are also reached through
                // CanInclude(IModelDefinitionResource) when the resource type is
                // ExternalReferenceResourceDefinition.
                return externalReferenceResources.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering external reference resources in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IServiceAddress> Filter(IEnumerable<IServiceAddress> serviceAddresses)
        {
            try
            {
                // Service addresses are also reached through CanInclude(IModelDefinitionResource)
                // when the resource type is ServiceAddressDefinition.
                return serviceAddresses.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering external reference resources in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IModelDefinition> Filter(IEnumerable<IModelDefinition> modelDefinitions)
        {
            try
            {
                // Here the method group resolves to the concrete CanInclude(IModelDefinition)
                // below, so each element is dispatched by its ModelType. An unknown tag or a
                // failed cast throws only when the result is enumerated, and that method, not this
                // one, logs it.
                return modelDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering models in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IModelDefinitionResource> Filter(IEnumerable<IModelDefinitionResource> modelDefinitionResources)
        {
            try
            {
                // Resolves to CanInclude(IModelDefinitionResource), which dispatches on
                // ModelResourceType as each element is enumerated.
                return modelDefinitionResources.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering models in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IModelDefinition modelDefinition)
        {
            try
            {
                // Dispatch follows the ModelType tag, not the runtime type. If an object reports a
                // tag whose interface it does not implement, the cast in that case throws
                // InvalidCastException, and the catch below logs and rethrows it.
                switch (modelDefinition.ModelType)
                {
                    case ModelType.Process:
                        // For example, a definition whose ModelType is Process is cast to
                        // IProcessDefinition, and the derived class's process check gives the
                        // result.
                        return CanInclude((IProcessDefinition)modelDefinition);
                    case ModelType.Entity:
                        return CanInclude((IEntityDefinition)modelDefinition);
                    case ModelType.View:
                        return CanInclude((IViewDefinition)modelDefinition);
                    case ModelType.ViewElement:
                        return CanInclude((IViewElementDefinition)modelDefinition);
                    case ModelType.ViewElementPack:
                        return CanInclude((IViewElementPackDefinition)modelDefinition);
                    case ModelType.Locale:
                        return CanInclude((ILocaleDefinition)modelDefinition); 
                    case ModelType.ChangeLog:
                        return CanInclude((IChangeLog)modelDefinition);
                    case ModelType.ExternalReference:
                        return CanInclude((IExternalReferenceDefinition)modelDefinition);
                    // The ExternalReferenceService tag is judged as an external process
                    // definition, not by the external reference check.
                    case ModelType.ExternalReferenceService:
                        return CanInclude((IExternalProcessDefinition)modelDefinition);
                    case ModelType.SoapServiceReference:
                        // The inner cast requires the object to implement the protocol-specific
                        // reference interface. The outer cast selects the
                        // IServiceReferenceDefinition overload, so SOAP, REST and gRPC references
                        // share one abstract check.
                        return CanInclude((IServiceReferenceDefinition)(ISoapServiceReferenceDefinition)modelDefinition);
                    case ModelType.RestServiceReference:
                        return CanInclude((IServiceReferenceDefinition)(IRestServiceReferenceDefinition)modelDefinition);
                    case ModelType.GrpcServiceReference:
                        return CanInclude((IServiceReferenceDefinition)(IGrpcServiceReferenceDefinition)modelDefinition);
                    case ModelType.ViewElementCompatibility:
                        return CanInclude((IViewElementCompatibility)modelDefinition);
                    case ModelType.QueryService:
                        return CanInclude((IQueryServiceDefinition)modelDefinition);
                    case ModelType.SoapServiceProcess:
                        return CanInclude((ISoapServiceProcessDefinition)modelDefinition);
                    case ModelType.GrpcServiceProcess:
                        return CanInclude((IGrpcServiceProcessDefinition)modelDefinition);
                    case ModelType.DataTransfer:
                        return CanInclude((IDataTransferDefinition)modelDefinition);
                    case ModelType.RestServiceProcess:
                        return CanInclude((IRestServiceProcessDefinition)modelDefinition);
                    default: 
                        // Any ModelType value without a case ends here and is logged below before
                        // propagating to the caller.
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            catch (System.Exception exception)
            {
                // Unlike Filter, this method runs the check at once. Exceptions from the derived
                // class's checks and from the casts are caught here, and the model itself is
                // passed into the message.
                ExceptionLogger.LogException(exception, "determining if model [{0}] is available in context {1}",
                    modelDefinition, GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IModelDefinitionResource modelDefinitionResource)
        {
            try
            {
                // Two resource kinds are recognised here. Each is cast to its interface and judged
                // by the matching abstract check, and a cast that fails is logged below.
                switch (modelDefinitionResource.ModelResourceType)
                {
                    case ModelResourceType.ServiceAddressDefinition:
                        return CanInclude((IServiceAddress)modelDefinitionResource);
                    case ModelResourceType.ExternalReferenceResourceDefinition:
                        return CanInclude((IExternalReferenceResource)modelDefinitionResource);
                    default:
                        // Any other ModelResourceType throws here and is logged below before
                        // reaching the caller.
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if model [{0}] is available in context {1}",
                    modelDefinitionResource, GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ILocaleDefinition> Filter(IEnumerable<ILocaleDefinition> localeDefinitions)
        {
            try
            {
                // Locales are also reached by the Locale case of the model dispatch. A locale seen
                // as ILocaleDefinition or as IModelDefinition tagged Locale gets its answer from
                // the same abstract check.
                return localeDefinitions.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering locales in context [{0}]", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IChangeLog> Filter(IEnumerable<IChangeLog> changeHistories)
        {
            try
            {
                // Each change log is passed to the IChangeLog check, the same one the ChangeLog
                // case of the model dispatch uses.
                return changeHistories.Where(CanInclude);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "filtering change history collection in context {0}", GetType().FullName);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            // Null is never equal, and this check returns before GetType would be called on a null
            // reference.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality compares exact runtime types. Two instances of one derived class are equal,
            // while an instance of a subclass of that class is not equal to an instance of the
            // class itself.
            if (other.GetType() == GetType()) return true;
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode() => GetType().GetHashCode();
    }
}
