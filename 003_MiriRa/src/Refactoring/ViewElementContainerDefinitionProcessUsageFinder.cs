/*
 * Scans a view element container's field properties for references to process definitions. For
 * each property, the display field's editor type picks a mapper from the current factory, and only
 * properties whose mapper is a ViewBehaviorChooserViewFieldEditorPropertyMapper are examined
 * further. Such a property's "ProcessId" value, when it is an IProcessDefinition, goes to the
 * injected criterion, which decides whether it matches and supplies the usage type. Each match
 * becomes a ProcessUsage located at the property's diagram node. Each call builds and returns a
 * new list, and any exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Finder for detecting <see cref="IViewElementContainerDefinition"/> references.
    /// </summary>
    public class ViewElementContainerDefinitionProcessUsageFinder : ModelDefinitionUsageFinder<IViewElementContainerDefinition>
    {
        /// <summary>
        /// Decides which referenced process definitions count as usages; set once in the
        /// constructor and shared by every FindUsages call.
        /// </summary>
        private readonly ProcessUsageSearchCriterion processUsageSearchCriterion;

        /// <summary>
        /// Gets the model types that this finder searches for.
        /// </summary>
        public override ModelType[] ModelTypes
        {
            get
            {
                // A new array is built on each get, so changing the returned array does not affect
                // later calls.
                return new[] { ModelType.ViewElement, ModelType.ViewElementPack };
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="processUsageSearchCriterion">A <see cref="ProcessUsageSearchCriterion"/>.</param>
        public ViewElementContainerDefinitionProcessUsageFinder(ProcessUsageSearchCriterion processUsageSearchCriterion)
        {
            Guard.NullArgument(processUsageSearchCriterion, nameof(processUsageSearchCriterion));
            this.processUsageSearchCriterion = processUsageSearchCriterion;
        }

        /// <summary>
        /// Finds the process usages.
        /// </summary>
        /// <param name="modelDefinition">A <see cref="IViewElementContainerDefinition"/> to find usages with.</param>
        /// <returns>A collection of usages for the given <paramref name="modelDefinition"/>.</returns>
        public override IList<IFoundUsage> FindUsages(IViewElementContainerDefinition modelDefinition)
        {
            try
            {
                var found = new List<IFoundUsage>();
                foreach (var boxProperty in modelDefinition.RetrieveFieldProperties())
                {
                    // The editor type decides the mapper; properties with any other mapper type
                    // are skipped.
                    var fieldEditorMapper = ViewFieldEditorPropertyMapperFactory.Current.Create(boxProperty.DisplayField.EditorType);
                    var behaviorChooserFieldMapper = fieldEditorMapper as ViewBehaviorChooserViewFieldEditorPropertyMapper;

                    if (behaviorChooserFieldMapper != null)
                    {
                        // The pattern match skips a missing or null value and any value that is
                        // not an IProcessDefinition.
                        if (boxProperty.PropertyValues["ProcessId"] is IProcessDefinition processDefinition)
                        {
                            UsageType usageType;
                            if (this.processUsageSearchCriterion.IsMatch(processDefinition, UsageLocationType.ViewElementNode, out usageType))
                            {
                                found.Add(new ProcessUsage(processDefinition, new ViewElementNodeUsageLocation(boxProperty.DiagramNode), usageType));
                            }
                        }
                    }
                }
                // Empty when no property qualifies or no referenced process matches.
                return found;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding process usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
