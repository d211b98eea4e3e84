/*
 * Finds the places in a process diagram that refer to a given external process, using two passes
 * over the diagram's nodes. The first pass hands each node to an
 * ExpressionVisitingProcessNodeVisitor. That visitor is given a factory that, for an expression
 * and a location, creates an ExternalProcessUsageExpressionVisitor sharing this finder's
 * criterion. The second pass uses the nested ProcessNodeVisitor, which acts only on
 * RunExternalProcessNode and records a usage when that node's configured external process matches.
 * The two result sets are merged into a new list.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Common;
using System.Collections.Generic;
using Renravel.Common.Utility;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Expression;
using System.Linq;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ProcessDefinitionExternalProcessUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly ExternalProcessUsageSearchCriterion externalProcessUsageSearchCriterion;

        public ProcessDefinitionExternalProcessUsageFinder([NotNull] ExternalProcessUsageSearchCriterion externalProcessUsageSearchCriterion)
        {
            // The criterion is required here and is shared by both passes, so they search for the
            // same process.
            Guard.NullArgument(externalProcessUsageSearchCriterion, nameof(externalProcessUsageSearchCriterion));
            this.externalProcessUsageSearchCriterion = externalProcessUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                // This one model supplies the nodes for both passes.
                var processDiagramModel = modelDefinition.RetrieveProcessModel();
                // The lambda receives an expression e and a location u. Each visitor it creates
                // ties its hits to that expression and location while reusing the shared
                // criterion.
                var visitor = new ExpressionVisitingProcessNodeVisitor((e, u) => new ExternalProcessUsageExpressionVisitor(e, externalProcessUsageSearchCriterion, u));
                foreach (IProcessNode processNode in processDiagramModel.Nodes)
                {
                    processNode.Accept(visitor);
                }
                // The second pass catches direct references held by nodes rather than those found
                // inside expressions.
                var processNodeVisitor = new ProcessNodeVisitor(externalProcessUsageSearchCriterion);
                foreach (IProcessNode processNode in processDiagramModel.Nodes)
                {
                    processNode.Accept(processNodeVisitor);
                }
                // Union keeps the expression usages first, then adds node usages, and drops
                // duplicates using default equality. Expression usages equal each other by
                // expression. Node usages use reference equality, so two of them are never merged.
                // A node usage never equals an expression usage, because the expression usage's
                // Equals requires the same type.
                return new List<IFoundUsage>(visitor.FoundUsages.Union<IFoundUsage>(processNodeVisitor.ExternalProcessUsages));
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding external process usages in [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Collects the external process references configured directly on run-external-process
        /// nodes. It keeps its own list, so a fresh instance is needed for each search.
        /// </summary>
        private class ProcessNodeVisitor : IProcessNodeVisitor
        {
            private readonly ExternalProcessUsageSearchCriterion externalProcessUsageSearchCriterion;

            private readonly IList<ExternalProcessUsage> externalProcessUsages;

            public IList<ExternalProcessUsage> ExternalProcessUsages => externalProcessUsages;

            public ProcessNodeVisitor([NotNull] ExternalProcessUsageSearchCriterion externalProcessUsageSearchCriterion)
            {
                externalProcessUsages = new List<ExternalProcessUsage>();
                Guard.NullArgument(externalProcessUsageSearchCriterion, nameof(externalProcessUsageSearchCriterion));
                this.externalProcessUsageSearchCriterion = externalProcessUsageSearchCriterion;
            }

            /// <summary>
            /// Every handler except the one for RunExternalProcessNode is empty, so only that node
            /// type contributes in this pass.
            /// </summary>
            public void Visit(AssignNode node)
            {
            }

            public void Visit(CreateNode node)
            {
            }

            public void Visit(CreateUiParametersNode node)
            {
            }

            public void Visit(CustomIlNode node)
            {
            }

            public void Visit(DataLookupNode node)
            {
            }

            public void Visit(DecisionNode node)
            {
            }

            public void Visit(EndNode node)
            {
            }

            public void Visit(EvaluationNode node)
            {
            }

            public void Visit(ExecuteProcessNode node)
            {
            }

            public void Visit(ListLookupNode node)
            {
            }

            public void Visit(ListManagementNode node)
            {
            }

            public void Visit(RaiseErrorsNode node)
            {
            }

            public void Visit(RepeatNode node)
            {
            }

            public void Visit(RunEventNode node)
            {
            }

            public void Visit(RunAsynchronousEventNode node)
            {
            }

            public void Visit(RunWebServiceNode node)
            {
            }

            public void Visit(RunExternalProcessNode node)
            {
                try
                {
                    // A node with no external process configured is skipped before reaching the
                    // criterion, whose null guard would otherwise throw.
                    IExternalProcessDefinition externalProcessDefinition = node.ExternalProcessDefinition;
                    UsageType usageType;
                    // Any match is recorded as a Reference usage by the criterion.
                    if (externalProcessDefinition != null && externalProcessUsageSearchCriterion.IsMatch(node.ExternalProcessDefinition, UsageLocationType.ProcessNode, out usageType))
                    {
                        // The location wraps the node itself, so the usage points at the exact
                        // step in the diagram.
                        externalProcessUsages.Add(new ExternalProcessUsage(externalProcessDefinition, new ProcessNodeUsageLocation(node), usageType));
                    }
                }
                catch (System.Exception exception)
                {
                    // The node is logged for context before the exception is rethrown.
                    ExceptionLogger.LogException(exception, "visiting [{0}]", node);
                    throw;
                }
            }

            public void Visit(ScheduleEventNode node)
            {
            }

            public void Visit(StartNode node)
            {
            }

            public void Visit(TestConditionNode node)
            {
            }

            public void Visit(TestDecisionNode node)
            {
            }

            public void Visit(ValidationNode node)
            {
            }

            public void Visit(ReverseNode node)
            {
            }

            public void Visit(EventDataLookupNode node)
            {
            }

            public void Visit(PageInstructionNode node)
            {
            }

            public void Visit(UiActionNode node)
            {
            }

            public void Visit(SelectOptionsNode node)
            {
            }

            public void Visit(RetrieveEventParametersNode node)
            {
            }

            public void Visit(SaveNode node)
            {
            }

            public void Visit(CommentNode node)
            {
            }

            public void Visit(CreateFromNode node)
            {
            }

            public void Visit(DeleteNode node)
            {
            }

            /// <summary>
            /// The class implements IProcessNodeVisitor, so adding a node type to that interface
            /// also requires a handler here, even an empty one.
            /// </summary>
            public void Visit(EventLookupNode node)
            {
            }
        }
    }
}
