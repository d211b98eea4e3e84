/*
 * Finds where a model item, such as an entity, data transfer, parameter, enumeration entry,
 * reference, process, view or member, is used across model definitions and, for some kinds, model
 * resources. Each public method checks its criterion, builds a fixed set of finders bound to that
 * criterion and passes them, with the criterion's search scope, to a private UsageSearch that is
 * created for that call. UsageSearch groups the finders by the model type or resource type they
 * report. It loads the stored definitions of those types through the operating context, puts the
 * caller's open copies in place of the stored ones with the same id, and asks each matching finder
 * for usages. When a refactoring session is supplied, the results come from the session's working
 * copies rather than from the scanned items. Failures are logged inside UsageSearch and again by
 * the public method, then rethrown.
 */
namespace MiriRa.Refactoring
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.ServiceLocation;
	using Renravel.Common.Utility;
	using MiriRa.Common;
	using BoundedContext;
	using MiriRa;

	[Singleton]
	public class UsageFinderService : IUsageFinderService
	{
		/// <summary>
		/// Resolved through ServiceFactory on every read; this class keeps no instance of its own.
		/// </summary>
		public static IUsageFinderService Current => ServiceFactory.Current.GetSingleton<IUsageFinderService>();

/// <summary>
/// Seven finders look for entity usages in entity, process, view element container, and REST, SOAP,
/// gRPC and external process definitions, each bound to the same criterion. Both the criterion and
/// the operating context are guarded here; UsageSearch later uses the context to load the stored
/// definitions.
/// </summary>
public IList<IFoundUsage> FindEntityUsages(EntityUsageSearchCriterion entityUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    // The guard calls sit inside the try, so anything they raise is also logged with the criterion
    // and rethrown; throw; keeps the original stack trace.
    try
    {
        Guard.NullArgument(entityUsageSearchCriterion, nameof(entityUsageSearchCriterion));
        Guard.NullArgument(operatingContext, nameof(operatingContext));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new EntityDefinitionEntityUsageFinder(entityUsageSearchCriterion),
            new ProcessDefinitionEntityUsageFinder(entityUsageSearchCriterion),
            new ViewElementContainerDefinitionEntityUsageFinder(entityUsageSearchCriterion),
            new RestServiceProcessDefinitionEntityUsageFinder(entityUsageSearchCriterion),
            new SoapServiceProcessDefinitionEntityUsageFinder(entityUsageSearchCriterion),
            new GrpcServiceProcessDefinitionEntityUsageFinder(entityUsageSearchCriterion),
            new ExternalProcessDefinitionEntityUsageFinder(entityUsageSearchCriterion)
        };

        // Only the criterion's SearchScope goes to UsageSearch; the finders keep the criterion
        // itself.
        var service = new UsageSearch(openModelDefinitions, entityUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        // An exception coming from service.Find has already been logged there under a generic
        // message, so it appears in the log twice, the second time with the criterion formatted
        // into {0}.
        ExceptionLogger.LogException(ex, "finding usages of entity [{0}]", entityUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Six finders are bound to the data transfer criterion; unlike the entity search, no view element
/// container finder is included.
/// </summary>
public IList<IFoundUsage> FindDataTransferUsages(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(dataTransferUsageSearchCriterion, nameof(dataTransferUsageSearchCriterion));
        Guard.NullArgument(operatingContext, nameof(operatingContext));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new DataTransferDefinitionDataTransferUsageFinder(dataTransferUsageSearchCriterion),
            new ProcessDefinitionDataTransferUsageFinder(dataTransferUsageSearchCriterion),
            new RestServiceProcessDefinitionDataTransferUsageFinder(dataTransferUsageSearchCriterion),
            new SoapServiceProcessDefinitionDataTransferUsageFinder(dataTransferUsageSearchCriterion),
            new GrpcServiceProcessDefinitionDataTransferUsageFinder(dataTransferUsageSearchCriterion),
            new ExternalProcessDefinitionDataTransferUsageFinder(dataTransferUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions, dataTransferUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of data transfer [{0}]", dataTransferUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Only the process definition finder runs, so only the model types it reports are loaded. The
/// operating context is passed on without a guard call.
/// </summary>
public IList<IFoundUsage> FindParameterUsages(ParameterUsageSearchCriterion parameterUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(parameterUsageSearchCriterion, nameof(parameterUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionParameterUsageFinder(parameterUsageSearchCriterion),
        };

        var service = new UsageSearch(openModelDefinitions, parameterUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of parameter [{0}]", parameterUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Same shape as FindParameterUsages with a service parameter finder; its log message uses the same
/// wording as the plain parameter search.
/// </summary>
public IList<IFoundUsage> FindServiceParameterUsages(ServiceParameterUsageSearchCriterion parameterUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(parameterUsageSearchCriterion, nameof(parameterUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionServiceParameterUsageFinder(parameterUsageSearchCriterion),
        };

        var service = new UsageSearch(openModelDefinitions, parameterUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of parameter [{0}]", parameterUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// External process parameters are likewise searched by a single process definition finder.
/// </summary>
public IList<IFoundUsage> FindExternalProcessParameterUsages(ExternalProcessParameterUsageSearchCriterion parameterUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(parameterUsageSearchCriterion, nameof(parameterUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionExternalProcessParameterUsageFinder(parameterUsageSearchCriterion),
        };

        var service = new UsageSearch(openModelDefinitions, parameterUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of parameter [{0}]", parameterUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// One process definition finder handles enumeration entries; the criterion's scope decides which
/// loaded definitions remain.
/// </summary>
public IList<IFoundUsage> FindEnumEntryUsages(EnumUsageSearchCriterion enumUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(enumUsageSearchCriterion, nameof(enumUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionEnumUsageFinder(enumUsageSearchCriterion),
        };

        var service = new UsageSearch(openModelDefinitions, enumUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of enumeration entry [{0}]", enumUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Uses the second UsageSearch constructor: besides five definition finders it passes a resource
/// finder, so Find also scans model resources and appends those results after the definition
/// results. The resource finder is the only finder here that also receives the operating context.
/// </summary>
public IList<IFoundUsage> FindExternalReferenceUsages(ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(externalReferenceUsageSearchCriterion, nameof(externalReferenceUsageSearchCriterion));
        Guard.NullArgument(operatingContext, nameof(operatingContext));

        // UsageSearch groups resource finders by ModelResourceType, the way it groups definition
        // finders by ModelType.
        var resourceUsageFinders = new IModelDefinitionResourceUsageFinder[]
        {
            new ExternalReferenceResourceExternalReferenceUsageFinder(externalReferenceUsageSearchCriterion, operatingContext),
        };

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ExternalReferenceDefinitionExternalReferenceUsageFinder(externalReferenceUsageSearchCriterion),
            new DataTransferDefinitionExternalReferenceUsageFinder(externalReferenceUsageSearchCriterion),
            new DataTransferProcessExternalReferenceUsageFinder(externalReferenceUsageSearchCriterion),
            new ProcessDefinitionExternalReferenceUsageFinder(externalReferenceUsageSearchCriterion),
            new ExternalProcessDefinitionExternalReferenceUsageFinder(externalReferenceUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions,
            externalReferenceUsageSearchCriterion.SearchScope, operatingContext, refactoringSession,
            resourceUsageFinders, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of external reference [{0}]", externalReferenceUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Service references are searched in five kinds of definition and in model resources. The resource
/// side uses ServiceAddressUsageFinder, the same type FindServiceAddressUsages uses, here built
/// from the service reference criterion.
/// </summary>
public IList<IFoundUsage> FindServiceReferenceUsages(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(serviceReferenceUsageSearchCriterion, nameof(serviceReferenceUsageSearchCriterion));
        Guard.NullArgument(operatingContext, nameof(operatingContext));

        var resourceUsageFinders = new IModelDefinitionResourceUsageFinder[]
        {
            new ServiceAddressUsageFinder(serviceReferenceUsageSearchCriterion),
        };

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ServiceReferenceDefinitionServiceReferenceUsageFinder(serviceReferenceUsageSearchCriterion),
            new DataTransferDefinitionServiceReferenceUsageFinder(serviceReferenceUsageSearchCriterion),
            new DataTransferProcessServiceReferenceUsageFinder(serviceReferenceUsageSearchCriterion),
            new ProcessDefinitionServiceReferenceUsageFinder(serviceReferenceUsageSearchCriterion),
            new ServiceProcessDefinitionServiceReferenceUsageFinder(serviceReferenceUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions,
            serviceReferenceUsageSearchCriterion.SearchScope, operatingContext, refactoringSession,
            resourceUsageFinders, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of service reference [{0}]", serviceReferenceUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// A single REST service reference finder handles security usages, and no resource search is made.
/// </summary>
public IList<IFoundUsage> FindServiceSecurityUsages(ServiceSecurityUsageSearchCriterion securityUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(securityUsageSearchCriterion, nameof(securityUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
             new RestServiceReferenceSecurityUsageFinder(securityUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions, securityUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of security [{0}]", securityUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Combines a resource search through ServiceAddressUsageFinder with two definition finders; as in
/// the other resource-backed searches, resource results follow definition results in the returned
/// list.
/// </summary>
public IList<IFoundUsage> FindServiceAddressUsages(ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(serviceAddressUsageSearchCriterion, nameof(serviceAddressUsageSearchCriterion));

        var resourceUsageFinders = new IModelDefinitionResourceUsageFinder[]
        {
            new ServiceAddressUsageFinder(serviceAddressUsageSearchCriterion),
        };

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
             new ServiceAddressProcessDefinitionServiceReferenceUsageFinder(serviceAddressUsageSearchCriterion),

             new ProcessDefinitionServiceAddressUsageFinder(serviceAddressUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions,
            serviceAddressUsageSearchCriterion.SearchScope, operatingContext, refactoringSession,
            resourceUsageFinders, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of service address [{0}]", serviceAddressUsageSearchCriterion);
        throw;
    }
}

        /// <summary>
        /// One process definition finder looks for uses of an external process; only the criterion
        /// is guarded.
        /// </summary>
        public IList<IFoundUsage> FindExternalProcessUsages(ExternalProcessUsageSearchCriterion externalProcessUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                Guard.NullArgument(externalProcessUsageSearchCriterion, nameof(externalProcessUsageSearchCriterion));

                var usageFinders = new IModelDefinitionUsageFinder[]
                {
                    new ProcessDefinitionExternalProcessUsageFinder(externalProcessUsageSearchCriterion)
                };

                var service = new UsageSearch(openModelDefinitions, externalProcessUsageSearchCriterion.SearchScope,
                                                        operatingContext, refactoringSession, usageFinders);

                return service.Find();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages of external process [{0}]", externalProcessUsageSearchCriterion);
                throw;
            }
        }

/// <summary>
/// Members are searched in process, view element container, entity and data transfer definitions. A
/// definition whose model type several of these finders report is passed to each of them in this
/// array order.
/// </summary>
public IList<IFoundUsage> FindMemberUsages(MemberUsageSearchCriterion memberUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(memberUsageSearchCriterion, nameof(memberUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionMemberUsageFinder(memberUsageSearchCriterion),
            new ViewElementContainerDefinitionMemberUsageFinder(memberUsageSearchCriterion),
            new EntityDefinitionMemberUsageFinder(memberUsageSearchCriterion),
            new DataTransferDefinitionMemberUsageFinder(memberUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions, memberUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of member [{0}]", memberUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// View element container nodes are searched only by a process definition finder.
/// </summary>
public IList<IFoundUsage> FindViewElementContainerNodeUsages(ViewElementContainerNodeUsageSearchCriterion nodeUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(nodeUsageSearchCriterion, nameof(nodeUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionViewElementContainerNodeUsageFinder(nodeUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions, nodeUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of view element container node [{0}]", nodeUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Three finders cover process, view element container and entity definitions; the operating
/// context is guarded as well as the criterion.
/// </summary>
public IList<IFoundUsage> FindProcessUsages(ProcessUsageSearchCriterion processUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(processUsageSearchCriterion, nameof(processUsageSearchCriterion));
        Guard.NullArgument(operatingContext, nameof(operatingContext));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionProcessUsageFinder(processUsageSearchCriterion),
            new ViewElementContainerDefinitionProcessUsageFinder(processUsageSearchCriterion),
            new EntityDefinitionProcessUsageFinder(processUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions, processUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of process [{0}]", processUsageSearchCriterion);
        throw;
    }
}

/// <summary>
/// Views are searched with the same three kinds of finder as processes, bound to the view
/// criterion.
/// </summary>
public IList<IFoundUsage> FindViewUsages(ViewUsageSearchCriterion viewUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
{
    try
    {
        Guard.NullArgument(viewUsageSearchCriterion, nameof(viewUsageSearchCriterion));

        var usageFinders = new IModelDefinitionUsageFinder[]
        {
            new ProcessDefinitionViewUsageFinder(viewUsageSearchCriterion),
            new ViewElementContainerDefinitionViewUsageFinder(viewUsageSearchCriterion),
            new EntityDefinitionViewUsageFinder(viewUsageSearchCriterion)
        };

        var service = new UsageSearch(openModelDefinitions, viewUsageSearchCriterion.SearchScope,
            operatingContext, refactoringSession, usageFinders);

        return service.Find();
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages of view [{0}]", viewUsageSearchCriterion);
        throw;
    }
}

        /// <summary>
        /// A single process definition finder looks for service process usages.
        /// </summary>
        public IList<IFoundUsage> FindServiceProcessUsages(ServiceProcessUsageSearchCriterion serviceProcessUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                Guard.NullArgument(serviceProcessUsageSearchCriterion, nameof(serviceProcessUsageSearchCriterion));

                var usageFinders = new IModelDefinitionUsageFinder[]
                {
                    new ProcessDefinitionServiceProcessUsageFinder(serviceProcessUsageSearchCriterion)
                };

                var service = new UsageSearch(openModelDefinitions, serviceProcessUsageSearchCriterion.SearchScope,
                                                        operatingContext, refactoringSession, usageFinders);

                return service.Find();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages of service process [{0}]", serviceProcessUsageSearchCriterion);
                throw;
            }
        }

        /// <summary>
        /// Query service usages are searched by a process definition finder and a view element
        /// container finder.
        /// </summary>
        public IList<IFoundUsage> FindQueryServiceUsages(QueryServiceUsageSearchCriterion queryServiceUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                Guard.NullArgument(queryServiceUsageSearchCriterion, nameof(queryServiceUsageSearchCriterion));

                var usageFinders = new IModelDefinitionUsageFinder[]
                {
                    new ProcessDefinitionQueryServiceUsageFinder(queryServiceUsageSearchCriterion),
                    new ViewElementContainerDefinitionQueryServiceUsageFinder(queryServiceUsageSearchCriterion)
                };

                var service = new UsageSearch(openModelDefinitions, queryServiceUsageSearchCriterion.SearchScope,
                    operatingContext, refactoringSession, usageFinders);

                return service.Find();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages of query service[{0}]", queryServiceUsageSearchCriterion);
                throw;
            }
        }

        /// <summary>
        /// Carries out one search. Each service method builds a new instance and calls Find once.
        /// The loaded definition and resource lists are cached in fields on first read, so a later
        /// Find on the same instance would reuse them.
        /// </summary>
        private class UsageSearch
		{
			/// <summary>
			/// Ids of the caller's open definitions; stored definitions with these ids are skipped
			/// so that the open copies are searched instead.
			/// </summary>
			private readonly HashSet<Renravel.Common.Identifiers.Identifier> openModelIds;
			/// <summary>
			/// Maps each model type to the finders that reported it in ModelTypes, in the order the
			/// finders were passed; a definition is searched only if its type has an entry.
			/// </summary>
			private readonly Dictionary<ModelType, List<IModelDefinitionUsageFinder>> usageFinders;

/// <summary>
/// The caller's open definitions as given; they are filtered through the search scope only when the
/// search runs.
/// </summary>
private readonly IEnumerable<IModelDefinition> openModelDefinitions;
/// <summary>
/// Scope taken from the criterion; it filters stored definitions, open definitions and resources.
/// </summary>
private readonly IUsageSearchScope usageSearchScope;
private readonly IOperatingContext operatingContext;
/// <summary>
/// May be null. When it is null, results come straight from the scanned items; otherwise they come
/// from the session's working copies.
/// </summary>
private readonly ModelDefinitionRefactoringSession refactoringSession;
/// <summary>
/// Full finder list, used to collect every model type that must be loaded.
/// </summary>
private readonly IModelDefinitionUsageFinder[] allUsageFinders;

/// <summary>
/// Cache for InclusiveModelDefinitions; null until the first read.
/// </summary>
private IEnumerable<IModelDefinition> inclusiveModelDefinitions;

private IEnumerable<IModelDefinition> InclusiveModelDefinitions
{
    get
    {
        // On first read, asks the operating context for the definitions of every model type any
        // finder reports, lets the scope filter them and caches the result. SelectMany keeps
        // repeats, so finders reporting [Process] and [Process, Entity] pass [Process, Process,
        // Entity].
        return inclusiveModelDefinitions ?? (inclusiveModelDefinitions = usageSearchScope.FilterModelsForInclusion(
                MiriRa.Common.ModelDefinitionServicesUtil.RetrieveDefinitionsForModelTypes(operatingContext,
                allUsageFinders.SelectMany(finder => finder.ModelTypes).ToArray())));
    }
}

/// <summary>
/// Resource-type counterpart of usageFinders; assigned only by the second constructor and null
/// otherwise.
/// </summary>
private readonly Dictionary<ModelResourceType, List<IModelDefinitionResourceUsageFinder>> resourceUsageFinders;
/// <summary>
/// True only after the second constructor; Find checks it so that the resource members, which stay
/// null after the first constructor alone, are never read.
/// </summary>
private readonly bool resourceSearchRequired;
/// <summary>
/// Resource finders as passed, used to collect the resource types to load.
/// </summary>
private readonly IModelDefinitionResourceUsageFinder[] resourceUsageFinder;

private IEnumerable<IModelDefinitionResource> inclusiveModelResources;

private IEnumerable<IModelDefinitionResource> InclusiveModelResources
{
    get
    {
        // Same lazy load and caching as InclusiveModelDefinitions, for the resource types the
        // resource finders report; open copies play no part here.
        return inclusiveModelResources ?? (inclusiveModelResources = usageSearchScope.FilterModelResourcesForInclusion(
                   MiriRa.Common.ModelDefinitionResourceServicesUtil.RetrieveDefinitionResourcesForModelTypes(operatingContext,
                resourceUsageFinder.SelectMany(finder => finder.ModelResourceTypes).ToArray())));
    }
}

/// <summary>
/// Stores the inputs, records the open definition ids and builds the model type map; no finder runs
/// until Find.
/// </summary>
public UsageSearch(IList<IModelDefinition> openModelDefinitions, IUsageSearchScope searchScope,
     IOperatingContext operatingContext,
     ModelDefinitionRefactoringSession refactoringSession,
     params IModelDefinitionUsageFinder[] usageFinders)
{
    this.openModelDefinitions = openModelDefinitions;
    this.usageSearchScope = searchScope;
    this.operatingContext = operatingContext;
    this.allUsageFinders = usageFinders;
    // Built once so that the per-definition check in FindModelDefinitions is a set lookup.
    openModelIds = openModelDefinitions
        .AsNullSafe()
        .Select(modelDefinition => modelDefinition.Id)
        .ToHashSet();

    this.usageFinders = new Dictionary<ModelType, List<IModelDefinitionUsageFinder>>();
    this.refactoringSession = refactoringSession;

    // A finder that reports two model types is added to both lists; a type reported twice by one
    // finder adds that finder twice to its list.
    foreach (var usageFinder in usageFinders)
    {
        foreach (var modelType in usageFinder.ModelTypes)
        {
            if (!this.usageFinders.ContainsKey(modelType))
            {
                this.usageFinders[modelType] = new List<IModelDefinitionUsageFinder>();
            }

            this.usageFinders[modelType].Add(usageFinder);
        }
    }
}

/// <summary>
/// Chains to the first constructor, whose body runs before this one, so the definition side is set
/// up first. This body then adds the resource finders and turns the resource search on.
/// </summary>
public UsageSearch(IList<IModelDefinition> openModelDefinitions, IUsageSearchScope searchScope,
     IOperatingContext operatingContext, 
     ModelDefinitionRefactoringSession refactoringSession,
     IModelDefinitionResourceUsageFinder[] resourceUsageFinders,
     params IModelDefinitionUsageFinder[] usageFinders) : this(openModelDefinitions, searchScope, operatingContext, refactoringSession, usageFinders)
{
    this.resourceUsageFinder = resourceUsageFinders;
    // Groups resource finders by ModelResourceType in the same way model finders are grouped
    // above.
    this.resourceUsageFinders = new Dictionary<ModelResourceType, List<IModelDefinitionResourceUsageFinder>>();

    foreach (var resourceUsageFinder in resourceUsageFinders)
    {
        foreach (var modelResourceType in resourceUsageFinder.ModelResourceTypes)
        {
            if (!this.resourceUsageFinders.ContainsKey(modelResourceType))
            {
                this.resourceUsageFinders[modelResourceType] = new List<IModelDefinitionResourceUsageFinder>();
            }

            this.resourceUsageFinders[modelResourceType].Add(resourceUsageFinder);
        }
    }

    // The flag is set last, after the resource members it guards have been assigned.
    resourceSearchRequired = true;
}

/// <summary>
/// Definition usages come first and resource usages are appended when enabled. A failure is logged
/// here under a generic message and rethrown, so the calling service method logs it a second time
/// with its criterion.
/// </summary>
public IList<IFoundUsage> Find()
{
    try
    {
        var usages = FindModelDefinitions();
        if (resourceSearchRequired)
        {
            usages.AddRange(FindModelResources());
        }
        return usages;
    }
    catch (Exception ex)
    {
        ExceptionLogger.LogException(ex, "finding usages");
        throw;
    }
}

/// <summary>
/// Scans every in-scope definition with the finders for its model type. Without a session, it
/// returns what the finders found. With a session, a definition whose scan found anything is
/// searched again in its working model, and only these second results are returned. Example: A has
/// two hits and B has none; with a session, only A's working model is searched, and its results are
/// returned, which may differ from those two.
/// </summary>
private List<IFoundUsage> FindModelDefinitions()
{
    // Deferred searches against working models; each closure holds its own finder and working
    // model.
    var usageReadTransactionContinuation = new List<Func<IEnumerable<IFoundUsage>>>();
    var usages = new List<IFoundUsage>();

    // Stored definitions whose id matches an open one are dropped and the scoped open definitions
    // are added, so an open definition is searched in its open form. Union also drops repeats by
    // the definitions' default equality.
    foreach (var modelDefinition in InclusiveModelDefinitions
        .Where(o => !openModelIds.Contains(o.Id))
        .Union(usageSearchScope.FilterModelsForInclusion(openModelDefinitions.AsNullSafe())))
    {
        // Definitions whose model type no finder reported are skipped.
        if (usageFinders.TryGetValue(modelDefinition.ModelType, out var finders))
        {
            foreach (var usageFinder in finders)
            {
                // Per-iteration locals used when the working model is requested and the deferred
                // search is created.
                var port = usageFinder;
                var md = modelDefinition;

                // This first scan runs in both modes; with a session it only decides whether the
                // definition is searched again.
                var value = port.FindUsages(modelDefinition);
                if (value.Any())
                {
                    if (refactoringSession == null)
                    {
                        usages.AddRange(value);
                    }
                    else
                    {
                        // Working models are fetched during the scan, but the searches on them run
                        // only after every definition has been scanned.
                        var working = refactoringSession.GetWorkingModel(md);

                        usageReadTransactionContinuation.Add(() =>
                        {
                            return port.FindUsages(working);
                        });
                    }
                }
            }
        }
    }
    var usageReadTransactionResult = new List<IFoundUsage>();

    // Without a session the collected usages are returned; the deferred list has nothing added to
    // it in that mode.
    if (refactoringSession == null) { return usages; }

    // Deferred searches run in the order they were added, so the results keep the definition and
    // finder order of the scan.
    foreach (var action in usageReadTransactionContinuation)
    {
        usageReadTransactionResult.AddRange(action());
    }

    // With a session, results found in the first scan are not part of the return value.
    return usageReadTransactionResult;
}

/// <summary>
/// Same two-mode scheme as FindModelDefinitions, applied to model resources and the session's
/// working resources; every resource comes from InclusiveModelResources, and this first read
/// triggers their loading.
/// </summary>
private List<IFoundUsage> FindModelResources()
{
    var usageReadTransactionContinuation = new List<Func<IEnumerable<IFoundUsage>>>();
    var usages = new List<IFoundUsage>();

    foreach (var resource in InclusiveModelResources)
    {
        // Resources whose type no resource finder reported are skipped.
        if (resourceUsageFinders.TryGetValue(resource.ModelResourceType, out var finders))
        {
            foreach (var usageFinder in finders)
            {
                var port = usageFinder;
                var md = resource;

                // First scan on the loaded resource; with a session it only decides whether the
                // working resource is searched.
                var value = port.FindUsages(resource);
                if (value.Any())
                {
                    if (refactoringSession == null)
                    {
                        usages.AddRange(value);
                    }
                    else
                    {
                        // The working resource is fetched now, while its search is deferred until
                        // the scan is complete.
                        var working = refactoringSession.GetWorkingModelResource(md);

                        usageReadTransactionContinuation.Add(() =>
                        {
                            return port.FindUsages(working);
                        });
                    }
                }
            }
        }
    }
    var usageReadTransactionResult = new List<IFoundUsage>();

    // Without a session the directly found resource usages are returned.
    if (refactoringSession == null) { return usages; }

    // Runs the deferred searches in scan order; their combined results are the session-mode
    // answer.
    foreach (var action in usageReadTransactionContinuation)
    {
        usageReadTransactionResult.AddRange(action());
    }

    return usageReadTransactionResult;
}


		}
	}
}
