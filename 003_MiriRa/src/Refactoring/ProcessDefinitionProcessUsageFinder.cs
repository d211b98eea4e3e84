/*
 * Finds where a given process is used inside one process definition. FindUsages loads the process
 * graph and passes a fresh private node visitor over every node. The visitor records a
 * ProcessUsage for each node whose process property points at a process the search criterion
 * accepts. After the walk, the definition as a whole is tested against the same criterion, which
 * adds one more usage when it is the searched process or derives from it. Results come back in the
 * order found, node usages first, and any exception is logged with the definition and rethrown.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Collection;
    using Renravel.Common.Utility;

    using MiriRa.Entity;

    using MiriRa.Process;

    /// <summary>
    /// Usage finder for instances of a [see cref="IProcessDefinition"/>.
    /// </summary>
    public class ProcessDefinitionProcessUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        /// <summary>
        /// Shared by every call to FindUsages. Each call builds its own visitor from it, so found
        /// usages never carry over from one call to the next.
        /// </summary>
        private readonly ProcessUsageSearchCriterion processUsageSearchCriterion;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessDefinitionProcessUsageFinder(
            [NotNull] ProcessUsageSearchCriterion processUsageSearchCriterion)
        {
            Guard.NullArgument(processUsageSearchCriterion, nameof(processUsageSearchCriterion));

            this.processUsageSearchCriterion = processUsageSearchCriterion;
        }

        /// <summary>
        /// Per-search visitor. Only the six node kinds that expose a ProcessProperty are checked;
        /// the web service and external process nodes, and every kind left empty in the base class,
        /// add nothing.
        /// </summary>
        private class ProcessProcessNodeVisitor : ProcessContainerProcessNodeVisitor
        {
            private readonly OrderedHashSet<IFoundUsage> foundUsages;
            private readonly ProcessUsageSearchCriterion processSearchCriterion;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ProcessProcessNodeVisitor([NotNull] ProcessUsageSearchCriterion processSearchCriterion)
            {
                // The set starts empty, and only TestProcessPropertyForUsage adds to it.
                this.foundUsages = new OrderedHashSet<IFoundUsage>();

                Guard.NullArgument(processSearchCriterion, nameof(processSearchCriterion));

                this.processSearchCriterion = processSearchCriterion;
            }

            public override OrderedHashSet<IFoundUsage> FoundUsages
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return this.foundUsages; }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(CreateUiParametersNode o)
            {
                try
                {
                    // Each overload delegates to the same check; the try block only adds the node
                    // to the log message before the exception is rethrown.
                    this.TestProcessPropertyForUsage(o, o.ProcessProperty);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "visiting the [{0}]", o);

                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(ExecuteProcessNode o)
            {
                try
                {
                    this.TestProcessPropertyForUsage(o, o.ProcessProperty);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "visiting the [{0}]", o);

                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(RunEventNode o)
            {
                try
                {
                    this.TestProcessPropertyForUsage(o, o.ProcessProperty);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "visiting the [{0}]", o);

                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(RunAsynchronousEventNode o)
            {
                try
                {
                    this.TestProcessPropertyForUsage(o, o.ProcessProperty);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "visiting the [{0}]", o);

                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(RunWebServiceNode o)
            {
                // There's nothing we're interested in here, it is a web method
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(RunExternalProcessNode o)
            {
                // There's nothing we're interested in here
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(RetrieveEventParametersNode o)
            {
                try
                {
                    this.TestProcessPropertyForUsage(o, o.ProcessProperty);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "visiting the [{0}]", o);

                    throw;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void Visit(ScheduleEventNode o)
            {
                try
                {
                    this.TestProcessPropertyForUsage(o, o.ProcessProperty);
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "visiting the [{0}]", o);

                    throw;
                }
            }
            
            /// <summary>
            /// Records a usage when the node's property is set, names a process, and the criterion
            /// accepts that process at node level. Example: with P as the searched process, a node
            /// calling Q, where Q derives from P, yields a ProcessUsage for Q with Descendant |
            /// Process. A node calling an unrelated process, or one with no property, adds nothing.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void TestProcessPropertyForUsage(IProcessNode o, ProcessEntityDefinitionProperty property)
            {
                UsageType usageType;

                if (property != null
                    && property.ProcessDefinition != null
                    && this.processSearchCriterion.IsMatch(property.ProcessDefinition, UsageLocationType.ProcessNode, out usageType))
                {
                    this.foundUsages.Add(
                        new ProcessUsage(property.ProcessDefinition, new ProcessNodeUsageLocation(o), usageType));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var processGraph = modelDefinition.RetrieveProcessModel();

                var processProcessNodeVisitor = new ProcessProcessNodeVisitor(this.processUsageSearchCriterion);

                // Accept dispatches to the Visit overload for the node's type, so the node's type
                // decides which check runs.
                foreach (IProcessNode node in processGraph.Nodes)
                {
                    node.Accept(processProcessNodeVisitor);
                }
                
                // Check the process being used from its meta data ie its type
                var foundUsages = new List<IFoundUsage>(processProcessNodeVisitor.FoundUsages);

                UsageType usageType;

                // At definition level, the criterion gives Self when this is the searched process
                // and Descendant when it derives from it. The node-level Process flag is never set
                // on this usage.
                if (this.processUsageSearchCriterion.IsMatch(
                    modelDefinition,
                    UsageLocationType.ProcessDefinition,
                    out usageType))
                {
                    foundUsages.Add(
                        new ProcessUsage(
                            modelDefinition,
                            new ProcessDefinitionUsageLocation(modelDefinition),
                            usageType));
                }
                
                // A new List built from the visitor's set, so a caller can change the result
                // without touching the visitor's collection.
                return foundUsages;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding process usages in [{0}]", modelDefinition);

                throw;
            }
        }
    }
}
