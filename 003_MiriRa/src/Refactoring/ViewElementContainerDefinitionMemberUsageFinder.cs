/*
 * Finds member usages in views and view element packs by checking fields that are bound to a data
 * source. For each field property map whose editor maps to a data-source property mapper, the
 * display and value member ids are read. Each id is tested against the criterion together with the
 * field's entity type. Every match adds one usage located at the field's diagram node, so a field
 * that matches through both ids yields two usages.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    public class ViewElementContainerDefinitionMemberUsageFinder :
        ModelDefinitionUsageFinder<IViewElementContainerDefinition>
    {
        private readonly MemberUsageSearchCriterion m_MemberUsageSearchCriterion;


        /// <summary>
        /// A new array is built on each read, listing the two model types this finder handles.
        /// </summary>
        public override ModelType[] ModelTypes => new[] {ModelType.View, ModelType.ViewElementPack};
        public ViewElementContainerDefinitionMemberUsageFinder(MemberUsageSearchCriterion memberUsageSearchCriterion)
        {
            m_MemberUsageSearchCriterion = memberUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages(IViewElementContainerDefinition modelDefinition)
        {
            try
            {
                var foundUsages = new List<IFoundUsage>();
                foreach (var viewElementFieldMap in modelDefinition.RetrieveFieldProperties())
                {
                    // Only fields whose editor type produces a data-source mapper carry the member
                    // ids checked below; other fields are skipped.
                    if (ViewFieldEditorPropertyMapperFactory.Current.Create(viewElementFieldMap.DisplayField.EditorType) is DataSourceViewFieldEditorPropertyMapper)
                    {
                        // Convert.ToString turns a null value into an empty string, which the
                        // empty check in AddFoundUsage filters out.
                        var displayMemberId = Convert.ToString(viewElementFieldMap.PropertyValues["DisplayPropertyId"]);
                        AddFoundUsage(modelDefinition, viewElementFieldMap, displayMemberId, foundUsages);
                        var valueMemberId = Convert.ToString(viewElementFieldMap.PropertyValues["ValuePropertyId"]);
                        AddFoundUsage(modelDefinition, viewElementFieldMap, valueMemberId, foundUsages);
                    }
                }
                return foundUsages;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding member for [{0}] usages in [{1}]", m_MemberUsageSearchCriterion, modelDefinition);
                throw;
            }
        }

        private void AddFoundUsage(IViewElementContainerDefinition modelDefinition, ViewElementDiagramNodeFieldPropertyMap viewElementFieldMap, string memberId, List<IFoundUsage> foundUsages)
        {
            // An EntityId value that is not a type definition becomes null through as, and the
            // short-circuiting conditions then skip the match. Each match is recorded with usage
            // type Reference.
            var entityDefinition = viewElementFieldMap.PropertyValues["EntityId"] as ITypeDefinition;
            if (entityDefinition != null && memberId.IsNotEmpty() && m_MemberUsageSearchCriterion.IsMatch(entityDefinition, memberId, UsageLocationType.ViewElementNode, out var usageType))
            {
                foundUsages.Add(new ViewMemberUsage(modelDefinition, new ViewElementNodeUsageLocation(viewElementFieldMap.DiagramNode), UsageType.Reference));
            }
        }
    }
}
