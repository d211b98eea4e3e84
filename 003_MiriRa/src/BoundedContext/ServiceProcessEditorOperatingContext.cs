/*
 * Answers, for an editor of service processes, whether each kind of definition belongs in this
 * context. For some kinds it asks a wrapped IOperatingContext, and for the rest it returns a fixed
 * true or false whatever the argument is. The SOAP, REST and gRPC service process definitions are
 * the only kinds accepted outright. Every CanInclude logs any exception with a message naming the
 * item and this context's type, then rethrows it. Equality and hashing take in both the base
 * Context and the wrapped context, so two instances wrapping equal inner contexts compare equal.
 */
using System;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.View;
using MiriRa.Change;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
    /// <summary>
    /// Overrides every CanInclude of Context and adds only one piece of state, the wrapped context
    /// that the delegating overloads consult.
    /// </summary>
    public class ServiceProcessEditorOperatingContext : Context
    {
        /// <summary>
        /// Fixed at construction and read by the delegating overloads, Equals and GetHashCode, so
        /// the result of any of these depends on what this holds.
        /// </summary>
        private readonly IOperatingContext _innerOperatingContext;

        /// <summary>
        /// No null check is made, so a null argument is stored as is. The delegating overloads then
        /// throw NullReferenceException, which their catch blocks log and rethrow.
        /// </summary>
        public ServiceProcessEditorOperatingContext(IOperatingContext innerOperatingContext)
        {
            // Set dependancies.
            _innerOperatingContext = innerOperatingContext;
        }

        /// <summary>
        /// Checks run from cheapest to most specific, so the cast on the last line only ever sees
        /// an object of exactly this runtime type.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Comparing exact runtime types means an instance of a derived class never equals an
            // instance of this class, in either direction.
            if (other.GetType() != GetType()) return false;
            return Equals((ServiceProcessEditorOperatingContext)other);
        }

        /// <summary>
        /// Combines the base hash and the inner hash with a multiply by 397 and an XOR. For
        /// example, a base hash of 1 and an inner hash of 5 give 397 ^ 5 = 392, and a null inner
        /// context adds 0, leaving 397 times the base hash.
        /// </summary>
        public override int GetHashCode()
        {
            return (base.GetHashCode() * 397) ^ (_innerOperatingContext != null ? _innerOperatingContext.GetHashCode() : 0);
        }

        /// <summary>
        /// Entities are judged entirely by the wrapped context. If it throws, the entity is written
        /// into the log message before the exception moves on.
        /// </summary>
        public override bool CanInclude(IEntityDefinition entityDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(entityDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if entity [{0}] exists in context {1}", entityDefinition, GetType().Name));
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the inner context's failure, not a new one.
                throw;
            }
        }

        public override bool CanInclude(IDataTransferDefinition dataTransfer)
        {
            try
            {
                return _innerOperatingContext.CanInclude(dataTransfer);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if data transfer [{0}] exists in context {1}", dataTransfer, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Type definitions are the one kind filtered here before delegating: a view-related
        /// classification is refused without asking the wrapped context.
        /// </summary>
        public override bool CanInclude(ITypeDefinition typeDefinition)
        {
            try
            {
                // If HasAnyFlag finds any one of the four view-related flags, the type is
                // excluded. For example, a type classified only as ViewElement returns false here,
                // while an entity-only type falls through to the wrapped context. A null
                // typeDefinition throws on reading Classification, and the catch logs it.
                if (typeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.View, TypeDefinitionClassification.ViewElement, TypeDefinitionClassification.ViewElementPack, TypeDefinitionClassification.DynamicViewRelatedEnumeration))
                {
                    return false;
                }
                // Reached only for types without those flags, so the wrapped context can still
                // exclude them but can never admit a view type.
                return _innerOperatingContext.CanInclude(typeDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if type [{0}] exists in context {1}", typeDefinition, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Theme resources are refused for any argument; the wrapped context is not consulted.
        /// </summary>
        public override bool CanInclude(ThemeResource themeResource)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if the theme resource [{0}] exists in the context [{1}]", themeResource, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Process definitions, like entities and data transfers, follow the wrapped context's
        /// answer unchanged.
        /// </summary>
        public override bool CanInclude(IProcessDefinition processDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(processDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if process [{0}] exists in context {1}", processDefinition, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Change logs are also decided by the wrapped context alone.
        /// </summary>
        public override bool CanInclude(IChangeLog changeLog)
        {
            try
            {
                return _innerOperatingContext.CanInclude(changeLog);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if change history [{0}] exists in context {1}", changeLog, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Query services, service references and service addresses are refused whatever is passed,
        /// including null.
        /// </summary>
        public override bool CanInclude(IQueryServiceDefinition queryService)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if query service [{0}] exists in context {1}", queryService, GetType().Name));
                throw;
            }
        }

        public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if service reference [{0}] exists in context {1}", serviceReferenceDefinition, GetType().Name));
                throw;
            }
        }

        public override bool CanInclude(IServiceAddress serviceAddress)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if service address [{0}] exists in context {1}", serviceAddress, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// SOAP service processes are accepted for any argument, null included, and the wrapped
        /// context is never asked, so it cannot exclude them.
        /// </summary>
        public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            try
            {
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if service process [{0}] exists in context {1}", serviceProcessDefinition, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// REST service processes are accepted on the same terms as SOAP ones.
        /// </summary>
        public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if REST service process [{0}] exists in context {1}", restServiceProcessDefinition, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// gRPC service processes are likewise accepted without consulting the wrapped context.
        /// Note that the log message wording is the same as the SOAP overload's.
        /// </summary>
        public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
        {
            try
            {
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// Locale definitions are refused, as are every view-related kind in the overloads below.
        /// </summary>
        public override bool CanInclude(ILocaleDefinition localeDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if the locale definition [{0}] exists in the context [{1}]", localeDefinition, GetType().Name);
                throw;
            }
        }

        public override bool CanInclude(IViewElementDefinition viewElementDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// External processes, external references and external reference resources are all handed
        /// to the wrapped context.
        /// </summary>
        public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(externalProcessDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if the external process [{0}] exists in the context [{1}]", externalProcessDefinition, GetType().Name));
                throw;
            }
        }

        public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(externalReferenceDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if the external reference [{0}] exists in the context [{1}]", externalReferenceDefinition, GetType().Name));
                throw;
            }
        }

        public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
        {
            try
            {
                return _innerOperatingContext.CanInclude(externalReferenceResource);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if the external reference [{0}] exists in the context [{1}]", externalReferenceResource, GetType().Name));
                throw;
            }
        }

        /// <summary>
        /// View element compatibilities are refused, matching the refusal of view types in the
        /// ITypeDefinition overload.
        /// </summary>
        public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if the view element compatibility [{0}] exists in the context [{1}]", viewElementCompatibility, GetType().Name));
                throw;
            }
        }

        public override bool CanInclude(IViewDefinition viewDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format("determining if the view [{0}] exists in the context [{1}]", viewDefinition, GetType().Name));
                throw;
            }
        }

        public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Called by Equals(object) only after the runtime type check, so other is non-null and of
        /// exactly this type there.
        /// </summary>
        protected bool Equals(ServiceProcessEditorOperatingContext other)
        {
            // Static object.Equals treats two null inner contexts as equal and a single null as
            // unequal, then falls back to the inner context's own Equals.
            return base.Equals(other) && Equals(_innerOperatingContext, other._innerOperatingContext);
        }
    }
}
