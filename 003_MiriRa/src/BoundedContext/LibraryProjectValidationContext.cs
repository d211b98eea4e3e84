/*
 * Narrows a library project context for validation by accepting the model kinds it overrides only
 * when they come from one of the project's attached libraries and LibraryProjectContext's
 * inherited rule also accepts them. The overridden kinds are entities, view element packs,
 * processes, change logs, SOAP, REST and gRPC service processes, data transfers, service and
 * external references, view elements, views and locales. Each override runs the library check
 * first and, through &&, consults the base rule only when that check passes. IsInLibrary is the
 * one shared test, and it reads the project's AttachedLibraries through the inherited
 * ProjectDefinition property. Any failure inside a check is logged with the item and the context's
 * runtime type name, then rethrown unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.ExternalService;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
    /// <summary>
    /// Kinds of model not overridden here keep LibraryProjectContext's inherited answer, with no
    /// library check added.
    /// </summary>
    public class LibraryProjectValidationContext : LibraryProjectContext, IValidationContext
    {
        /// <summary>
        /// Adds no state of its own; the project definition is handed to the LibraryProjectContext
        /// constructor unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LibraryProjectValidationContext(IProjectDefinition projectDefinition) : base(projectDefinition)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IEntityDefinition entityDefinition)
        {
            try
            {
                // Order matters: when the entity's library is not attached, && yields false
                // without running the base rule. Example: with attached libraries A and B, an
                // entity from library C is rejected here, while one from A is accepted only if
                // base.CanInclude also returns true.
                return IsInLibrary(entityDefinition) && base.CanInclude(entityDefinition);
            }
            catch (Exception exception)
            {
                // The template receives the entity and this context's runtime type name, so a
                // subclass shows its own name in the log.
                ExceptionLogger.LogException(exception, "determining if entity [{0}] exists in context [{1}]", entityDefinition, GetType().Name);

                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the failure as if nothing had been caught, and logging is the only
                // side effect.
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
        {
            try
            {
                return IsInLibrary(viewElementPackDefinition) && base.CanInclude(viewElementPackDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IProcessDefinition processDefinition)
        {
            try
            {
                return IsInLibrary(processDefinition) && base.CanInclude(processDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if process [{0}] exists in context [{1}]", processDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IChangeLog changeLog)
        {
            try
            {
                // Passing a change log to IsInLibrary treats it as a model definition, so change
                // logs are also limited by the library they belong to.
                return IsInLibrary(changeLog) && base.CanInclude(changeLog);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if change log [{0}] exists in context [{1}]", changeLog, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            try
            {
                return IsInLibrary(serviceProcessDefinition) && base.CanInclude(serviceProcessDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if service process [{0}] exists in context [{1}]", serviceProcessDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                return IsInLibrary(restServiceProcessDefinition) && base.CanInclude(restServiceProcessDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if REST service process [{0}] exists in context [{1}]", restServiceProcessDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
        {
            try
            {
                return IsInLibrary(grpcServiceProcessDefinition) && base.CanInclude(grpcServiceProcessDefinition);
            }
            catch (Exception exception)
            {
                // Unlike the neighbouring handlers, this one formats the message itself with the
                // invariant culture and passes the finished string to the logger.
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IDataTransferDefinition dataTransfer)
        {
            try
            {
                return IsInLibrary(dataTransfer) && base.CanInclude(dataTransfer);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if data transfer [{0}] exists in context [{1}]", dataTransfer, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
        {
            try
            {
                return IsInLibrary(serviceReferenceDefinition) && base.CanInclude(serviceReferenceDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if service reference [{0}] exists in context [{1}]", serviceReferenceDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                return IsInLibrary(externalReferenceDefinition) && base.CanInclude(externalReferenceDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if external reference [{0}] exists in context [{1}]", externalReferenceDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewElementDefinition viewElementDefinition)
        {
            try
            {
                return IsInLibrary(viewElementDefinition) && base.CanInclude(viewElementDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewDefinition viewDefinition)
        {
            try
            {
                return IsInLibrary(viewDefinition) && base.CanInclude(viewDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(ILocaleDefinition localeDefinition)
        {
            try
            {
                // A locale defined in a library that is not attached is excluded from the
                // validation context even when the base rule would accept it.
                return IsInLibrary(localeDefinition) && base.CanInclude(localeDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determine if the locale [{0}] exists in the context [{1}]", localeDefinition, GetType().Name);

                throw;
            }
        }

        /// <summary>
        /// Compares each attached library with the item's LibraryDefinition using the library's
        /// Equals, stopping at the first match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsInLibrary(IModelDefinition o)
        {
            // If AttachedLibraries is empty, Any returns false without evaluating the lambda, so
            // every overridden CanInclude in this class answers false; otherwise
            // o.LibraryDefinition is read once per library until a match is found.
            return ProjectDefinition.AttachedLibraries.Any(library => library.Equals(o.LibraryDefinition));
        }
    }
}
