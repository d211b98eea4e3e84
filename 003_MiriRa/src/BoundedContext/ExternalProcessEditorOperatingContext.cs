using System;
using Renravel.Common;
using MiriRa.Change;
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
    /// Editing context for an external-process editor: every view-related artifact, and every kind
    /// of service, locale or theme item, is always excluded here, while entities, data transfers,
    /// processes, change logs and external items are decided by the wrapped context.
    /// </summary>
    public class ExternalProcessEditorOperatingContext : Context
    {
        #region Fields

        /// <summary>
        /// Decides every kind this class does not reject outright, and takes part in equality and
        /// the hash code, so two instances match only when their inner contexts match.
        /// </summary>
        private readonly IOperatingContext innerOperatingContext;

        #endregion

        #region Construction

        /// <summary>
        /// The inner context is not checked for null; a null one leads to an exception, which is
        /// logged and rethrown, on the first delegated query.
        /// </summary>
        public ExternalProcessEditorOperatingContext (IOperatingContext innerOperatingContext)
        {
            this.innerOperatingContext = innerOperatingContext;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares exact runtime types, so a subclass instance is never equal to this class even
        /// with the same inner context.
        /// </summary>
        public override bool Equals (object other)
        {
            if (ReferenceEquals (null, other))
            {
                return false;
            }

            if (ReferenceEquals (this, other))
            {
                return true;
            }

            if (other.GetType () != GetType ())
            {
                return false;
            }

            // The cast is safe because the runtime types were just shown to be identical.
            return Equals ((ExternalProcessEditorOperatingContext) other);
        }

        /// <summary>
        /// Must stay consistent with Equals: both combine the base state with the inner context,
        /// and a null inner context hashes as zero.
        /// </summary>
        public override int GetHashCode ()
        {
            unchecked
            {
                // The unchecked block lets the multiply by the prime 397 wrap on overflow instead
                // of throwing when checked arithmetic is enabled.
                return (base.GetHashCode () * 397) ^ (innerOperatingContext != null ? innerOperatingContext.GetHashCode () : 0);
            }
        }

        /// <summary>
        /// Every delegating check logs a failure with the item and this context's name, then
        /// rethrows with the original stack trace kept by the bare throw.
        /// </summary>
        public override bool CanInclude (IEntityDefinition entityDefinition)
        {
            try
            {
                return innerOperatingContext.CanInclude (entityDefinition);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if entity [{0}] exists in context {1}", entityDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IDataTransferDefinition dataTransfer)
        {
            try
            {
                return innerOperatingContext.CanInclude (dataTransfer);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if data transfer [{0}] exists in context {1}", dataTransfer, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// The view filter runs before delegation, so the inner context can never admit a
        /// view-related type here, whatever it would answer.
        /// </summary>
        public override bool CanInclude (ITypeDefinition typeDefinition)
        {
            try
            {
                // view related types are never part of this context
                if (typeDefinition.Classification.HasAnyFlag (
                    TypeDefinitionClassification.View, 
                    TypeDefinitionClassification.ViewElement,
                    TypeDefinitionClassification.ViewElementPack, 
                    TypeDefinitionClassification.DynamicViewRelatedEnumeration))
                {
                    return false;
                }

                // Only types without any of the four view flags reach the inner context.
                return innerOperatingContext.CanInclude (typeDefinition);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if type [{0}] exists in context {1}", typeDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// Theme resources are always excluded; the handler only keeps the same shape as the
        /// delegating checks.
        /// </summary>
        public override bool CanInclude (ThemeResource themeResource)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, "determining if the theme resource [{0}] exists in the context [{1}]", themeResource, GetType ().Name);

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IProcessDefinition processDefinition)
        {
            try
            {
                return innerOperatingContext.CanInclude (processDefinition);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if process [{0}] exists in context {1}", processDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IChangeLog changeLog)
        {
            try
            {
                return innerOperatingContext.CanInclude (changeLog);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if change history [{0}] exists in context {1}", changeLog, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// Query services, service references, service addresses and SOAP, REST and gRPC service
        /// processes are always excluded, whatever the inner context would say.
        /// </summary>
        public override bool CanInclude (IQueryServiceDefinition queryService)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if query service [{0}] exists in context {1}", queryService, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IServiceReferenceDefinition serviceReferenceDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if service reference [{0}] exists in context {1}", serviceReferenceDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IServiceAddress serviceAddress)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if service address [{0}] exists in context {1}", serviceAddress, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if service process [{0}] exists in context {1}", serviceProcessDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if REST service process [{0}] exists in context {1}", restServiceProcessDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// Locales are always excluded.
        /// </summary>
        public override bool CanInclude (ILocaleDefinition localeDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, "determining if the locale definition [{0}] exists in the context [{1}]", localeDefinition, GetType ().Name);

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// View elements, view element compatibility, views and view element packs are always
        /// excluded, matching the type filter above.
        /// </summary>
        public override bool CanInclude (IViewElementDefinition viewElementDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// External processes, external references and external reference resources are left to the
        /// inner context.
        /// </summary>
        public override bool CanInclude (IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                return innerOperatingContext.CanInclude (externalProcessDefinition);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if the external process [{0}] exists in the context [{1}]", externalProcessDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                return innerOperatingContext.CanInclude (externalReferenceDefinition);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if the external reference [{0}] exists in the context [{1}]", externalReferenceDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }
        public override bool CanInclude (IExternalReferenceResource externalReferenceResource)
        {
            try
            {
                return innerOperatingContext.CanInclude (externalReferenceResource);
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if the external reference [{0}] exists in the context [{1}]", externalReferenceResource, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IViewElementCompatibility viewElementCompatibility)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if the view element compatibility [{0}] exists in the context [{1}]", viewElementCompatibility, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IViewDefinition viewDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, string.Format ("determining if the view [{0}] exists in the context [{1}]", viewDefinition, GetType ().Name));

                // rethrow the exception so its not lost
                throw;
            }
        }

        public override bool CanInclude (IViewElementPackDefinition viewElementPackDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                // make sure all known exceptions are logged
                ExceptionLogger.LogException (exception, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType ().Name);

                // rethrow the exception so its not lost
                throw;
            }
        }

        /// <summary>
        /// Assumes other is not null; the public Equals already rules out null and a different
        /// runtime type before calling this.
        /// </summary>
        protected bool Equals (ExternalProcessEditorOperatingContext other)
        {
            // The static object.Equals treats two null inner contexts as equal and otherwise uses
            // the inner context's own equality.
            return base.Equals (other) && Equals (innerOperatingContext, other.innerOperatingContext);
        }

        #endregion
    }
}
