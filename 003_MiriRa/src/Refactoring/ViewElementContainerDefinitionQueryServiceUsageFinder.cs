/*
 * Finds where a given query service is used as the data source of fields in form-view and
 * modal-dialog containers. FindUsages goes through each field property of the container, and only
 * fields whose editor type maps to a DataSourceViewFieldEditorPropertyMapper are examined. For
 * those fields, the value under "EntityId" is tested against the shared criterion, and each match
 * becomes a QueryServiceUsage located at the field's diagram node.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;

    using Renravel.Common;
    using MiriRa.Common;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;
    using MiriRa.View;

    /// <summary>
    /// Defines the <see cref="ViewElementContainerDefinitionQueryServiceUsageFinder" />
    /// </summary>
    public class ViewElementContainerDefinitionQueryServiceUsageFinder : ModelDefinitionUsageFinder<IViewElementContainerDefinition>
    {
        /// <summary>
        /// The same criterion object is used on every call to FindUsages.
        /// </summary>
        private readonly QueryServiceUsageSearchCriterion usageSearchCriterion;

        /// <summary>
        /// Gets the ModelTypes
        /// </summary>
        public override ModelType[] ModelTypes => new[]
        {
            ModelType.FormViewContainerDefinition
            , ModelType.ModalDialogViewContainerDefinition
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementContainerDefinitionQueryServiceUsageFinder"/> class.
        /// </summary>
        /// <param name="queryServiceUsageSearchCriterion">The QueryService usage search criterion<see cref="QueryServiceUsageSearchCriterion"/></param>
        public ViewElementContainerDefinitionQueryServiceUsageFinder(QueryServiceUsageSearchCriterion queryServiceUsageSearchCriterion)
        {
            usageSearchCriterion = queryServiceUsageSearchCriterion;
        }

        /// <summary>
        /// The FindUsages
        /// </summary>
        /// <param name="modelDefinition">The modelDefinition<see cref="IViewElementContainerDefinition"/></param>
        /// <returns>The <see cref="IList{IFoundUsage}"/></returns>
        public override IList<IFoundUsage> FindUsages(IViewElementContainerDefinition modelDefinition)
        {
            try
            {
                var foundUsages = new List<IFoundUsage>();
                // A new list is built on every call, so results never carry over between
                // containers.
                var viewElementProperties = modelDefinition.RetrieveFieldProperties();

                foreach (var viewElementProperty in viewElementProperties)
                {
                    // The editor type decides the case, and any mapper other than the data-source
                    // mapper means the field is skipped.
                    var isEditorQueryService = ViewFieldEditorPropertyMapperFactory.Current.Create(viewElementProperty.DisplayField.EditorType) is DataSourceViewFieldEditorPropertyMapper;

                    if (isEditorQueryService)
                    {
                        // The type pattern fails on a null or non-type value, so IsMatch never
                        // sees a null.
                        if (viewElementProperty.PropertyValues["EntityId"] is ITypeDefinition dataSourceValue
                            && usageSearchCriterion.IsMatch(dataSourceValue
                                                            , out UsageType usageType
                                                            , out var matchingQueryServiceDefinition))
                        {
                            foundUsages.Add(new QueryServiceUsage(matchingQueryServiceDefinition
                                                                  , new ViewElementNodeUsageLocation(viewElementProperty.DiagramNode)
                                                                  , usageType));
                        }
                    }
                }

                // May be empty, and a second match on the same node is added again rather than
                // merged.
                return foundUsages;
            }
            catch (Exception ex)
            {
                // The container is logged, and the original exception is rethrown unchanged.
                ExceptionLogger.LogException(ex, "finding queryService usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
