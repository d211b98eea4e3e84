/*
 * Finds where an entity is used by data-source editor fields of view element containers. Only
 * field property maps whose editor yields a data-source mapper are inspected. A field whose entity
 * type explicitly matches the searched entity counts as a reference. A field whose entity merely
 * matches the criterion counts only when its display or value property names a searched member.
 * Other editor types are ignored.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Common;
    using Entity;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using TypeDefinition;
    using View;

    public class ViewElementContainerDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<IViewElementContainerDefinition>
    {
        private readonly EntityUsageSearchCriterion entityUsageSearchCriterion;

        public override ModelType[] ModelTypes
        {
            // Replaces the lazily cached single type from the base class. This finder serves two
            // model types and builds a new array on each read.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new[] { ModelType.ViewElement, ModelType.WebPartViewElementContainer }; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewElementContainerDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            this.entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages(IViewElementContainerDefinition modelDefinition)
        {
            try
            {
                var foundUsages = new List<IFoundUsage>();
                var nodeFieldPropertyMaps = modelDefinition.RetrieveFieldProperties();

                foreach (var nodeFieldPropertyMap in nodeFieldPropertyMaps)
                {
                    // A mapper is created per field from its editor type and is used only to test
                    // its kind.
                    var propertyMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(nodeFieldPropertyMap.DisplayField.EditorType);
                    if (propertyMapper is DataSourceViewFieldEditorPropertyMapper)
                    {
                        // A value that is not an ITypeDefinition becomes null through the as-cast,
                        // and the field is skipped.
                        var entityType = nodeFieldPropertyMap.PropertyValues["EntityId"] as ITypeDefinition;
                        if (entityType != null)
                        {
                            // An explicit match records the searched entity itself as a Reference,
                            // without looking at display or value properties.
                            if (this.entityUsageSearchCriterion.IsExplicitMatch(entityType))
                            {
                                foundUsages.Add(new EntityUsage(this.entityUsageSearchCriterion.EntityToFind, new ViewElementNodeUsageLocation(nodeFieldPropertyMap.DiagramNode), UsageType.Reference));
                            }
                            else
                            {
                                UsageType usageType;
                                IEntityDefinition usageEntityDefinition;
                                // Otherwise a criterion match alone is not enough; the member
                                // check below must also pass.
                                if (this.entityUsageSearchCriterion.IsMatch(entityType, out usageType, out usageEntityDefinition))
                                {
                                    // Convert.ToString turns a null property value into an empty
                                    // string before the member check.
                                    string displayProperty = Convert.ToString(nodeFieldPropertyMap.PropertyValues["DisplayPropertyId"]);
                                    string valueProperty = Convert.ToString(nodeFieldPropertyMap.PropertyValues["ValuePropertyId"]);

                                    // Either property naming a searched member is sufficient. The
                                    // usage then records the definition and usage kind returned by
                                    // IsMatch.
                                    if (this.entityUsageSearchCriterion.IsMemberMatch(displayProperty) || this.entityUsageSearchCriterion.IsMemberMatch(valueProperty))
                                    {
                                        foundUsages.Add(new EntityUsage(usageEntityDefinition, new ViewElementNodeUsageLocation(nodeFieldPropertyMap.DiagramNode), usageType));
                                    }
                                }
                            }
                        }
                    }
                }

                return foundUsages;
            }
            catch (Exception exception)
            {
                // Logs the container definition, then rethrows the original exception.
                ExceptionLogger.LogException(exception, "finding entity usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
