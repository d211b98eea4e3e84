/*
 * Decides what a preview build may contain. It admits the view whose Id matches the previewed
 * container, the view element packs that container depends on or the container itself, entities
 * from the project's core and authorization libraries, and types backed by a model or built in,
 * plus every locale and theme resource. Processes, change logs, query services, data transfers,
 * service addresses, SOAP, REST and gRPC service processes, service references, external
 * processes, references and resources, view elements and view element compatibility entries are
 * refused. The constructor captures the project, the preview definition and the preview's pack
 * dependencies, and the CanInclude overrides only read these fields. Equality and the hash code
 * depend on Context's own equality together with the preview and project definitions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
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
using MiriRa.QueryService;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
    /// <summary>
    /// Derives from Context directly, so every kind not overridden here keeps Context's answer.
    /// </summary>
    public class PreviewBuildContext : Context, IBuildContext, IPreviewContext
    {
        /// <summary>
        /// Pack dependencies gathered from the preview at construction; CanInclude for packs looks
        /// here first, and this class never recomputes the set, so later changes to the preview's
        /// dependencies are not seen.
        /// </summary>
        private readonly HashSet<IViewElementPackDefinition> _viewElementPacks;
        /// <summary>
        /// The container being previewed; its Id is what views and extra packs are matched against,
        /// and it takes part in Equals and GetHashCode.
        /// </summary>
        private readonly IViewElementContainerDefinition _previewDefinition;
        /// <summary>
        /// Supplies the core and authorization libraries that entities are checked against, and is
        /// also part of equality.
        /// </summary>
        private readonly IProjectDefinition _projectDefinition;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PreviewBuildContext(IProjectDefinition projectDefinition, IViewElementContainerDefinition previewDefinition)
        {
            _projectDefinition = projectDefinition;
            _previewDefinition = previewDefinition;
            // Gathered once here rather than per call, so each pack lookup is a single hash-set
            // membership test.
            _viewElementPacks = previewDefinition.RetrieveViewElementPackDependencies();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IEntityDefinition entityDefinition)
        {
            // Static object.Equals treats two nulls as equal and otherwise calls the first
            // argument's Equals, so an entity with no library matches only when the project's core
            // or authorization library is also null.
            try
            {
                // NOTE: Preview should support known built in types
                return Equals(entityDefinition.LibraryDefinition, _projectDefinition.CoreLibrary)
                    || Equals(entityDefinition.LibraryDefinition, _projectDefinition.AuthorizationLibrary);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if entity {0} exists in the context {1}", entityDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(ITypeDefinition typeDefinition)
        {
            try
            {
                // A null type is refused before any of its members is read.
                if (typeDefinition == null)
                {
                    return false;
                }

                // support entity types if entity is in scope
                if (typeDefinition.ModelDefinition != null)
                {
                    // Types backed by a model defer to that model; the base keyword makes this a
                    // non-virtual call into Context's overload for the ModelDefinition's declared
                    // type, rather than a direct call to the overrides in this class.
                    return base.CanInclude(typeDefinition.ModelDefinition);
                }

                // NOTE: Preview should support known built in types
                if (typeDefinition.InnerTypeDefinition.IsBuiltIn())
                {
                    // Reached only for types without a model: a built-in inner type is allowed,
                    // and anything else falls through to false below.
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                // Logged and then rethrown with a bare throw, so the caller still receives the
                // original exception and stack trace.
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if type [{0}] exists in context {1}", typeDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IProcessDefinition processDefinition)
        {
            // The answer does not depend on the argument, so this returns false even for null; the
            // same holds for every constant-result override below.
            try
            {
                // NOTE: Preview does not support processes
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if process [{0}] exists in context {1}", processDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IChangeLog changeLog)
        {
            try
            {
                // NOTE: Preview does not support change log
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the history change [{0}] exists in context {1}", changeLog, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IQueryServiceDefinition queryService)
        {
            try
            {
                // NOTE: Preview does not support query service
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the query service [{0}] exists in context {1}", queryService, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IDataTransferDefinition dataTransfer)
        {
            try
            {
                // NOTE: Preview does not support data transfers
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the data transfer [{0}] exists in context {1}", dataTransfer, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IServiceAddress serviceAddress)
        {
            try
            {
                // NOTE: Preview does not support service addresses
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the service address [{0}] exists in context {1}", serviceAddress, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            try
            {
                // NOTE: Preview does not support SOAP service processes
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if service process [{0}] exists in context {1}", serviceProcessDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                // NOTE: Preview does not support REST service processes
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if REST service process [{0}] exists in context {1}", restServiceProcessDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
        {
            try
            {
                // NOTE: Preview does not support gRPC processes
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if service process [{0}] exists in context {1}", grpcServiceProcessDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
        {
            try
            {
                // NOTE: Preview does not support service references
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if service reference [{0}] exists in context {1}", serviceReferenceDefinition, GetType().Name));

                throw;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                // External processes, like the external references and resources that follow, are
                // refused outright.
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if external process [{0}] exists in context {1}", externalProcessDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if external reference [{0}] exists in context {1}", externalReferenceDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IExternalReferenceResource externalReferenceResource)
        {
            try
            {
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if external reference resource [{0}] exists in context {1}", externalReferenceResource, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(ILocaleDefinition localeDefinition)
        {
            try
            {
                // Every locale is accepted regardless of its value, null included.
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if the locale [{0}] exists in the context [{1}]", localeDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(ThemeResource themeResource)
        {
            try
            {
                // Theme resources are likewise all accepted.
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if the theme resource [{0}] exists in the context [{1}]", themeResource, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewElementCompatibility viewElementCompatibility)
        {
            try
            {
                // View element compatibility entries are all refused.
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the view element compatibility [{0}] exists in the context [{1}]", viewElementCompatibility, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // An exact runtime type match is required, so an instance of a subclass never equals a
            // plain PreviewBuildContext through this method.
            if (other.GetType() != GetType())
            {
                return false;
            }

            // The type check above guarantees the cast succeeds; it selects the protected overload
            // that compares fields.
            return Equals((PreviewBuildContext)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing, even in a
            // build with overflow checking on.
            unchecked
            {
                // _viewElementPacks is left out, matching Equals, which does not compare it
                // either.
                var hashCode = base.GetHashCode();

                // Each step multiplies by 397 and XORs in the next hash, with null counting as 0.
                // Example: base hash 1 and preview hash 5 give 1*397=397 and 397^5=392; a null
                // project then gives 392*397=155624 and 155624^0=155624.
                hashCode = (hashCode * 397) ^ (_previewDefinition != null ? _previewDefinition.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_projectDefinition != null ? _projectDefinition.GetHashCode() : 0);

                return hashCode;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewElementPackDefinition viewElementPackDefinition)
        {
            try
            {
                // Accepts any pack the preview depends on first, using the set's own equality
                // comparer.
                if (_viewElementPacks.Contains(viewElementPackDefinition))
                {
                    return true;
                }

                // Otherwise accepts the pack only when it is the previewed container itself,
                // matched by Id through static object.Equals, which also handles a null Id on
                // either side.
                return Equals(viewElementPackDefinition.Id, _previewDefinition.Id);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if element pack [{0}] exists in context [{1}]", viewElementPackDefinition, GetType().Name);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewElementDefinition viewElementDefinition)
        {
            // Only whole packs and the matching view pass; individual view elements never do.
            try
            {
                // NOTE: Build context does not support view elements
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanInclude(IViewDefinition viewDefinition)
        {
            try
            {
                // Only the view whose Id equals the preview container's Id is included, so a
                // preview of one view never pulls in other views.
                return Equals(viewDefinition.Id, _previewDefinition.Id);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, string.Format(CultureInfo.InvariantCulture, "determining if the view [{0}] exists in the context [{1}]", viewDefinition, GetType().Name));

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Equals(PreviewBuildContext other)
        {
            // Field comparison uses static object.Equals, so two contexts with null previews or
            // null projects still match on that field; the pack set is not compared, and
            // GetHashCode ignores it too.
            return base.Equals(other) && Equals(_previewDefinition, other._previewDefinition) && Equals(_projectDefinition, other._projectDefinition);
        }
    }
}
