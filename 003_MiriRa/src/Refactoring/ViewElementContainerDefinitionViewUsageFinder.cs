/*
 * Gathers every place a view element container refers to a view, in three passes that each call
 * the same criterion with a different location type. First, behavior chooser field properties are
 * checked for a "ViewId" value that is a container definition. Second, every pack diagram node is
 * checked for the pack definition it references. Third, the scanned container itself is offered to
 * the criterion. Results keep that order, field usages first and the container itself last, in a
 * new list per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    /// <summary>
    ///   Finder for detecting <see cref="IViewElementContainerDefinition"/> references.
    /// </summary>
    public class ViewElementContainerDefinitionViewUsageFinder : ModelDefinitionUsageFinder<IViewElementContainerDefinition>
    {
        /// <summary>
        /// Shared by all three passes; it alone decides what matches and which usage type is
        /// reported.
        /// </summary>
        private readonly ViewUsageSearchCriterion viewUsageSearchCriterion;

        /// <summary>
        /// Gets the model types that this finder searches for.
        /// </summary>
        public override ModelType[] ModelTypes
        {
            get
            {
                return new[] {ModelType.ViewElement, ModelType.ViewElementPack};
            }
        }

        /// <summary>
        ///   Constructor
        /// </summary>
        ///   <param name="viewUsageSearchCriterion">A non-null <see cref="ViewUsageSearchCriterion"/>.</param>
        public ViewElementContainerDefinitionViewUsageFinder([NotNullAttribute] ViewUsageSearchCriterion viewUsageSearchCriterion)
        {
            // Rejecting null here means FindUsages can call the criterion without a null check.
            Guard.NullArgument(viewUsageSearchCriterion, "viewUsageSearchCriterion");
            this.viewUsageSearchCriterion = viewUsageSearchCriterion;
        }

        /// <summary>
        ///   Finds the view usages.
        /// </summary>
        ///   <param name="modelDefinition">
        ///     A <see cref="IViewElementContainerDefinition"/> to find usages with.
        ///   </param>
        ///   <returns>A collection of usages for the given <paramref name="modelDefinition"/>.</returns>
        public override IList<IFoundUsage> FindUsages([NotNullAttribute] IViewElementContainerDefinition modelDefinition)
        {
            try
            {
                // The guard sits inside the try, so a null argument is also logged by the catch
                // below before it propagates.
                Guard.NullArgument(modelDefinition, "modelDefinition");
                var found = new List<IFoundUsage>();
                    foreach (var boxProperty in modelDefinition.RetrieveFieldProperties())
                    {
                        var fieldEditorMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(boxProperty.DisplayField.EditorType);
                        var behaviorChooserFieldMapper = fieldEditorMapper as ViewBehaviorChooserViewFieldEditorPropertyMapper;

                        if (behaviorChooserFieldMapper != null)
                        {
                            // A null value or one that is not an IViewElementContainerDefinition
                            // is skipped without a usage.
                            if (boxProperty.PropertyValues["ViewId"] is IViewElementContainerDefinition viewDefinition)
                            {
                                UsageType usageType;
                                if (this.viewUsageSearchCriterion.IsMatch(viewDefinition, UsageLocationType.ViewElementNode, out usageType))
                                {
                                    found.Add(new ViewElementContainerViewUsage(viewDefinition, new ViewElementNodeUsageLocation(boxProperty.DiagramNode), usageType));
                                }
                            }
                        }
                    }

                // OfType keeps only pack nodes; all other diagram node types are left out of this
                // pass.
                var diagramNodes = modelDefinition.RetrieveAllDiagramNodes().OfType<ViewElementPackDiagramNode>();
                foreach (var diagramNode in diagramNodes)
                {
                    // A pack node may have no definition; the null check below stops it from
                    // reaching the criterion.
                    var viewDefinition = diagramNode.ElementPackDefinition;

                    UsageType usageType;
                    // The && short-circuits, so IsMatch only runs for a node with a definition.
                    if (viewDefinition != null && this.viewUsageSearchCriterion.IsMatch(viewDefinition, UsageLocationType.ViewElementPackNode, out usageType))
                    {
                        found.Add(new ViewElementContainerViewUsage(viewDefinition, new ViewElementPackNodeUsageLocation(diagramNode), usageType));
                    }
                }

                UsageType viewDefinitionUsageType;
                // The scanned container is tested as well, located at itself, so a match on the
                // definition being searched is reported next to the references it makes.
                if (this.viewUsageSearchCriterion.IsMatch(modelDefinition, UsageLocationType.ViewElementContainerDefinition, out viewDefinitionUsageType))
                {
                    found.Add(new ViewElementContainerViewUsage(modelDefinition, new ViewElementContainerUsageLocation(modelDefinition), viewDefinitionUsageType));
                }

                // Empty when no pass produced a match.
                return found;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding view usages in [{0}]", modelDefinition);
                // Rethrowing with throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
