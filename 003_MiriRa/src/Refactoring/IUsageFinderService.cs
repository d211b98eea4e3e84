/*
 * Declares seventeen usage searches, one per kind of model element. Each search takes its own
 * criterion type plus the same three inputs: the open model definitions, an operating context and
 * a refactoring session. Each returns an IList of IFoundUsage, so results from different searches
 * share one type. The session parameter carries no annotation in any of them, unlike the nullable
 * session in the refactoring task's FindTargets.
 */
using System.Collections.Generic;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
    public interface IUsageFinderService
    {
        /// <summary>
        /// As in most searches here, the criterion is marked NotNull while the models, context and
        /// session are not.
        /// </summary>
        IList<IFoundUsage> FindDataTransferUsages([NotNull] DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindEntityUsages([NotNull] EntityUsageSearchCriterion entityUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);
        /// <summary>
        /// Takes an EnumUsageSearchCriterion rather than an entry-specific type, and leaves the
        /// criterion unannotated.
        /// </summary>
        IList<IFoundUsage> FindEnumEntryUsages(EnumUsageSearchCriterion enumUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession);

        /// <summary>
        /// The parameter shares the name parameterUsageSearchCriterion with two other searches, but
        /// here its type is the external process criterion, and it is unannotated.
        /// </summary>
        IList<IFoundUsage> FindExternalProcessParameterUsages(ExternalProcessParameterUsageSearchCriterion parameterUsageSearchCriterion,
           IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        /// <summary>
        /// Kept apart from the external process parameter search, which takes its own criterion
        /// type.
        /// </summary>
        IList<IFoundUsage> FindExternalProcessUsages([NotNull] ExternalProcessUsageSearchCriterion externalProcessUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindExternalReferenceUsages(
            [NotNull] ExternalReferenceUsageSearchCriterion externalReferenceUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession);

        /// <summary>
        /// The view element container node search below reuses this method's parameter name,
        /// memberUsageSearchCriterion, with a different type.
        /// </summary>
        IList<IFoundUsage> FindMemberUsages([NotNull] MemberUsageSearchCriterion memberUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);
        /// <summary>
        /// Plain parameter search; service parameters and external process parameters each have
        /// their own search and criterion type.
        /// </summary>
        IList<IFoundUsage> FindParameterUsages([NotNull] ParameterUsageSearchCriterion parameterUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);
        /// <summary>
        /// Distinct from the service process and external process searches, which take other
        /// criterion types.
        /// </summary>
        IList<IFoundUsage> FindProcessUsages([NotNull] ProcessUsageSearchCriterion processUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);
        /// <summary>
        /// The query service criterion is unannotated, unlike the service criteria that follow.
        /// </summary>
        IList<IFoundUsage> FindQueryServiceUsages(QueryServiceUsageSearchCriterion queryServiceUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindServiceParameterUsages([NotNull] ServiceParameterUsageSearchCriterion parameterUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindServiceProcessUsages([NotNull] ServiceProcessUsageSearchCriterion serviceProcessUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindServiceReferenceUsages([NotNull] ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindServiceSecurityUsages([NotNull] ServiceSecurityUsageSearchCriterion securityUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession);

        /// <summary>
        /// The parameter is named memberUsageSearchCriterion, but its type is the view element
        /// container node criterion, and it is unannotated.
        /// </summary>
        IList<IFoundUsage> FindViewElementContainerNodeUsages(ViewElementContainerNodeUsageSearchCriterion memberUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        IList<IFoundUsage> FindViewUsages([NotNull] ViewUsageSearchCriterion viewUsageSearchCriterion,
            IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

        /// <summary>
        /// Declared on one line, and its criterion carries no NotNull mark.
        /// </summary>
        IList<IFoundUsage> FindServiceAddressUsages(ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion, IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);
    }
}
