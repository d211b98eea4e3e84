/*
 * Wraps another operating context and answers, for each kind of definition, whether it belongs to
 * the context. It adds one rule of its own, for type definitions tied to a single view element
 * container. Almost every CanInclude and Filter member passes its argument straight to the wrapped
 * context. The type definition members first accept dynamic types whose compound identifier
 * contains the view definition's identifier, and the ITypeDefinition filter sends each item back
 * through that CanInclude overload. Every CanInclude and Filter member catches any exception, logs
 * it with the runtime type name, and rethrows it unchanged. Equality and hashing use only the two
 * wrapped references.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.BoundedContext
{
    /// <summary>
    /// Holds no state besides the two readonly references set in the constructor. An instance never
    /// changes after construction, and its answers depend only on the wrapped context and the view
    /// definition.
    /// </summary>
    public class ViewElementContainerProcessEditorOperatingContext : IOperatingContext
    {
        /// <summary>
        /// Answers every inclusion and filter question this class does not settle itself. The type
        /// definition overloads fall back to it whenever the dynamic-type rule does not claim the
        /// item.
        /// </summary>
        private readonly IOperatingContext _innerOperatingContext;
        /// <summary>
        /// Only its Id is read, in CanInclude(ITypeDefinition), to recognise dynamic types that
        /// belong here. The reference also takes part in Equals and GetHashCode.
        /// </summary>
        private readonly IViewElementContainerDefinition _viewDefinition;

        /// <summary>
        /// Stores both references as given, with no argument checks. A null inner context raises a
        /// NullReferenceException on the first delegating call, which that member logs and
        /// rethrows. A null view definition fails only when a dynamic type with a compound
        /// identifier is checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementContainerProcessEditorOperatingContext(IOperatingContext innerOperatingContext, IViewElementContainerDefinition viewDefinition)
        {
            _innerOperatingContext = innerOperatingContext;
            _viewDefinition = viewDefinition;
        }

        /// <summary>
        /// Delegates unchanged to the wrapped context, so the try/catch adds only logging. `throw;`
        /// rethrows the same exception object with its original stack trace, so callers see exactly
        /// what the inner context threw. NoInlining stops the JIT from inlining this or any other
        /// member, so each stays its own frame in that trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IEntityDefinition entityDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(entityDefinition);
            }
            catch (Exception ex)
            {
                // GetType().Name is the runtime type name, so a subclass of this wrapper appears
                // under its own name in the log message.
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", entityDefinition, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Holds the class's only inclusion rule of its own. A type definition is accepted without
        /// asking the wrapped context when its classification has the Dynamic flag and its Id is a
        /// CompoundIdentifier that contains the view definition's Id. Any other type gets the
        /// wrapped context's answer, including a dynamic one with a plain identifier. So this
        /// overload can widen what the inner context accepts but never narrow it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(ITypeDefinition typeDefinition)
        {
            try
            {
                // HasFlag tests a bit, so a classification that combines Dynamic with other flags
                // still passes. A null typeDefinition fails here with a NullReferenceException,
                // which the catch below logs and rethrows.
                if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Dynamic))
                {
                    // The pattern match tests the runtime type and binds typeId in one step. An Id
                    // of any other identifier type, or a null Id, skips the rule and falls through
                    // to the wrapped context.
                    if (typeDefinition.Id is CompoundIdentifier typeId)
                    {
                        // Example: with a view definition whose Id is V, a dynamic type whose
                        // compound Id contains V returns true here, even if the wrapped context
                        // would answer false. If the compound Id lacks V, control drops to the
                        // fallback below.
                        if (typeId.ContainsIdentifier(_viewDefinition.Id))
                            return true;
                    }
                }

                // Reached for non-dynamic types and for dynamic types that the rule above did not
                // claim.
                return _innerOperatingContext.CanInclude(typeDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", typeDefinition, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// ThemeResource is taken as a concrete type rather than an interface, unlike the other
        /// parameters. The call still passes straight through.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(ThemeResource themeResource)
        {
            try
            {
                return _innerOperatingContext.CanInclude(themeResource);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", themeResource, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Process definitions get no rule here. Only type definitions are compared with the view
        /// definition, and the wrapped context alone decides this case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IProcessDefinition processDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(processDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", processDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IChangeLog changeLog)
        {
            try
            {
                return _innerOperatingContext.CanInclude(changeLog);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", changeLog, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Compatibility entries are not compared with _viewDefinition. Inclusion is decided only
        /// by the wrapped context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IViewElementCompatibility viewElementCompatibility)
        {
            try
            {
                return _innerOperatingContext.CanInclude(viewElementCompatibility);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", viewElementCompatibility, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(externalProcessDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", externalProcessDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(externalReferenceDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", externalReferenceDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IServiceReferenceDefinition serviceReferenceDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(serviceReferenceDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", serviceReferenceDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IExternalReferenceResource externalReferenceResource)
        {
            try
            {
                return _innerOperatingContext.CanInclude(externalReferenceResource);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", externalReferenceResource, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Same pass-through as the other overloads. Only the log wording differs, naming a service
        /// address instead of a model.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IServiceAddress serviceAddress)
        {
            try
            {
                return _innerOperatingContext.CanInclude(serviceAddress);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if service address [{0}] exists in context [{1}]", serviceAddress, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IQueryServiceDefinition queryService)
        {
            try
            {
                return _innerOperatingContext.CanInclude(queryService);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", queryService, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IDataTransferDefinition dataTransfer)
        {
            try
            {
                return _innerOperatingContext.CanInclude(dataTransfer);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", dataTransfer, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// SOAP, gRPC and REST service process definitions each have their own overload. All three
        /// pass through with no view-specific check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(ISoapServiceProcessDefinition serviceProcessDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(serviceProcessDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", serviceProcessDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IGrpcServiceProcessDefinition grpcServiceProcessDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(grpcServiceProcessDefinition);
            }
            catch (Exception ex)
            {
                // The log message is built by string interpolation before the call and passed with
                // no format arguments. Unlike the other overloads, it has no brackets around the
                // type name.
                ExceptionLogger.LogException(ex, $"determining if service process [{grpcServiceProcessDefinition}] exists in context {GetType().Name}");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IRestServiceProcessDefinition restServiceProcessDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(restServiceProcessDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", restServiceProcessDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(IModelDefinition modelDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(modelDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", modelDefinition, GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanInclude(ILocaleDefinition localeDefinition)
        {
            try
            {
                return _innerOperatingContext.CanInclude(localeDefinition);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if model [{0}] exists in context [{1}]", localeDefinition, GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// This and most other Filter overloads return whatever sequence the wrapped context
        /// produces. The catch sees only exceptions thrown during that call, not ones raised later
        /// while the caller enumerates the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> Filter(IEnumerable<IEntityDefinition> entityDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(entityDefinitions);
            }
            catch (Exception ex)
            {
                // No single item is at hand here, so the message names only the context type.
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IDataTransferDefinition> Filter(IEnumerable<IDataTransferDefinition> dataTransferDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(dataTransferDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ISoapServiceProcessDefinition> Filter(IEnumerable<ISoapServiceProcessDefinition> serviceProcessDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(serviceProcessDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IGrpcServiceProcessDefinition> Filter(IEnumerable<IGrpcServiceProcessDefinition> serviceProcessDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(serviceProcessDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IRestServiceProcessDefinition> Filter(IEnumerable<IRestServiceProcessDefinition> restServiceProcessDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(restServiceProcessDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IExternalProcessDefinition> Filter(IEnumerable<IExternalProcessDefinition> externalProcessDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(externalProcessDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IExternalReferenceDefinition> Filter(IEnumerable<IExternalReferenceDefinition> externalReferenceDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(externalReferenceDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IServiceReferenceDefinition> Filter(IEnumerable<IServiceReferenceDefinition> serviceReferenceDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(serviceReferenceDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IExternalReferenceResource> Filter(IEnumerable<IExternalReferenceResource> externalReferenceResources)
        {
            try
            {
                return _innerOperatingContext.Filter(externalReferenceResources);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IServiceAddress> Filter(IEnumerable<IServiceAddress> serviceAddresses)
        {
            try
            {
                return _innerOperatingContext.Filter(serviceAddresses);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// This overload does not call the wrapped context's Filter. It applies
        /// CanInclude(ITypeDefinition) to each item, so dynamic types claimed by the view rule
        /// survive filtering. All other items are judged by the inner context's CanInclude rather
        /// than its Filter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ITypeDefinition> Filter(IEnumerable<ITypeDefinition> typeDefinitions)
        {
            try
            {
                // The method group binds to the ITypeDefinition overload of CanInclude. Where is
                // lazy, so items are checked only when the caller enumerates the result, in input
                // order. An exception for one item is then logged by that CanInclude overload's
                // own catch, not this one. A null sequence makes Where throw ArgumentNullException
                // at once, which is caught here.
                return typeDefinitions.Where(CanInclude);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IProcessDefinition> Filter(IEnumerable<IProcessDefinition> processDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(processDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IModelDefinition> Filter(IEnumerable<IModelDefinition> modelDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(modelDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// IModelDefinitionResource has a Filter overload in this class but no matching CanInclude
        /// overload. The filtering is left entirely to the wrapped context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IModelDefinitionResource> Filter(IEnumerable<IModelDefinitionResource> modelDefinitionResources)
        {
            try
            {
                return _innerOperatingContext.Filter(modelDefinitionResources);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IChangeLog> Filter(IEnumerable<IChangeLog> changeHistories)
        {
            try
            {
                return _innerOperatingContext.Filter(changeHistories);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ILocaleDefinition> Filter(IEnumerable<ILocaleDefinition> localeDefinitions)
        {
            try
            {
                return _innerOperatingContext.Filter(localeDefinitions);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// The last pass-through. Like the others, it returns the inner sequence as is, without
        /// copying or re-checking items.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ThemeResource> Filter(IEnumerable<ThemeResource> themeResources)
        {
            try
            {
                return _innerOperatingContext.Filter(themeResources);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining if models exist in context [{0}]", GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Null gives false and the same instance gives true. An object of a different runtime
        /// type, including a subclass of this one, gives false before any field comparison runs.
        /// </summary>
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
            if (other.GetType() != GetType())
            {
                return false;
            }

            // The cast makes the call resolve to the protected overload below, which is more
            // specific than Equals(object), so this does not recurse.
            return Equals((ViewElementContainerProcessEditorOperatingContext) other);
        }

        /// <summary>
        /// Combines the same two fields that Equals compares, so equal wrappers get equal hashes,
        /// and a null field contributes 0. Example: an inner hash of 1 and a view hash of 2 give 1
        /// * 397 ^ 2 = 397 ^ 2 = 399.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // unchecked makes the multiplication wrap on overflow instead of throwing, even when
            // the build enables overflow checking.
            unchecked
            {
                return ((_innerOperatingContext != null ? _innerOperatingContext.GetHashCode() : 0) * 397) ^
                       (_viewDefinition != null ? _viewDefinition.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Compares each field with the static object.Equals, which treats two nulls as equal and
        /// otherwise calls the first value's Equals. other must not be null; the public override
        /// rules that out before casting, but a subclass calling this directly must do so itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Equals(ViewElementContainerProcessEditorOperatingContext other)
        {
            return Equals(_innerOperatingContext, other._innerOperatingContext) && Equals(_viewDefinition, other._viewDefinition);
        }
    }
}
