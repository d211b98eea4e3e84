/*
 * Extension methods let a sequence or a single definition ask an IOperatingContext about itself,
 * forwarding to the context's Filter and CanInclude with the arguments swapped. Calls therefore
 * read as definitions.InContext(context) or definition.IsInContext(context). No filtering or
 * checking happens here: results, laziness and any logging come from the context implementation.
 * With a Context, InContext returns a deferred Where query and IsInContext answers at once.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Localization;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.BoundedContext
{
    /// <summary>
    /// No method checks operatingContext, so a null context throws NullReferenceException at the
    /// forwarding call.
    /// </summary>
    public static class ContextExtensions
    {
        /// <summary>
        /// The extended sequence is passed on unchanged. With a Context, a null sequence makes
        /// Where throw ArgumentNullException, which Filter logs and rethrows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IEntityDefinition> InContext(this IEnumerable<IEntityDefinition> entityDefinitions,
            IOperatingContext operatingContext) => 
            operatingContext.Filter(entityDefinitions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<ISoapServiceProcessDefinition> InContext(
            this IEnumerable<ISoapServiceProcessDefinition> serviceProcessDefinitions, IOperatingContext operatingContext) =>
            operatingContext.Filter(serviceProcessDefinitions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IGrpcServiceProcessDefinition> InContext(
            this IEnumerable<IGrpcServiceProcessDefinition> serviceProcessDefinitions, IOperatingContext operatingContext) =>
            operatingContext.Filter(serviceProcessDefinitions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<ITypeDefinition> InContext(this IEnumerable<ITypeDefinition> typeDefinitions,
            IOperatingContext operatingContext) => 
            operatingContext.Filter(typeDefinitions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<ILocaleDefinition> InContext(
            this IEnumerable<ILocaleDefinition> localeDefinitions, IOperatingContext operatingContext) => 
            operatingContext.Filter(localeDefinitions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<ThemeResource> InContext(this IEnumerable<ThemeResource> themeResources,
            IOperatingContext operatingContext) => 
            operatingContext.Filter(themeResources);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IProcessDefinition> InContext(this IEnumerable<IProcessDefinition> processDefinitions,
            IOperatingContext operatingContext) => 
            operatingContext.Filter(processDefinitions);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IChangeLog> InContext(this IEnumerable<IChangeLog> changeHistories,
            IOperatingContext operatingContext) => 
            operatingContext.Filter(changeHistories);

        /// <summary>
        /// With a Context, this reaches the Filter over IModelDefinition, so each element is
        /// dispatched by its ModelType as the result is enumerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IModelDefinition> InContext(this IEnumerable<IModelDefinition> modelDefinitions,
            IOperatingContext operatingContext) => 
            operatingContext.Filter(modelDefinitions);

        /// <summary>
        /// With a Context, each resource is dispatched by its ModelResourceType during enumeration,
        /// and an unrecognised resource type throws at that point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IModelDefinitionResource> InContext(
            this IEnumerable<IModelDefinitionResource> modelDefinitionResources, IOperatingContext operatingContext) => 
            operatingContext.Filter(modelDefinitionResources);

        /// <summary>
        /// IsInContext evaluates immediately and returns the context's answer for one definition.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this IEntityDefinition entityDefinition, IOperatingContext operatingContext) => 
            operatingContext.CanInclude(entityDefinition);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this ITypeDefinition typeDefinition, IOperatingContext operatingContext) => 
            operatingContext.CanInclude(typeDefinition);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this IProcessDefinition processDefinition, IOperatingContext operatingContext) => 
            operatingContext.CanInclude(processDefinition);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this ThemeResource themeResource, IOperatingContext operatingContext) => 
            operatingContext.CanInclude(themeResource);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this ILocaleDefinition localeDefinition, IOperatingContext operatingContext) => 
            operatingContext.CanInclude(localeDefinition);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this ISoapServiceProcessDefinition serviceProcessDefinition,
            IOperatingContext operatingContext) => operatingContext.CanInclude(serviceProcessDefinition);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this IGrpcServiceProcessDefinition serviceProcessDefinition,
            IOperatingContext operatingContext) => operatingContext.CanInclude(serviceProcessDefinition);

        /// <summary>
        /// The argument's static type picks the overload. A process held as IModelDefinition goes
        /// through the ModelType dispatch, while the same object held as IProcessDefinition calls
        /// the process check directly. With a Context, both end at the same abstract check when its
        /// ModelType is Process.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInContext(this IModelDefinition modelDefinition, IOperatingContext operatingContext) =>
            operatingContext.CanInclude(modelDefinition);
    }
}
