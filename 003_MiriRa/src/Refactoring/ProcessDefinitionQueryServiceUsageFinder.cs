/*
 * Finds where a given query service is used inside one process definition. Results are gathered
 * from three sources in a fixed order: usages on nodes found by a query-service node visitor,
 * usages inside node expressions found by an expression-walking visitor, and the process's input
 * and output variables whose data type the criterion accepts. The graph's nodes are walked twice,
 * once for each visitor, and every match is judged by the same criterion. Any exception is logged
 * with the definition and rethrown.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;

    using MiriRa.Expression;

    using MiriRa.Process;
    using MiriRa.QueryService;

    /// <summary>
    /// Usage finder for instances of a [see cref="IProcessDefinition"/>.
    /// </summary>
    public class ProcessDefinitionQueryServiceUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly QueryServiceUsageSearchCriterion queryServiceUsageSearchCriterion;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessDefinitionQueryServiceUsageFinder(
            [NotNull] QueryServiceUsageSearchCriterion queryServiceUsageSearchCriterion)
        {
            Guard.NullArgument(queryServiceUsageSearchCriterion, nameof(queryServiceUsageSearchCriterion));

            this.queryServiceUsageSearchCriterion = queryServiceUsageSearchCriterion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages(IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                var processGraph = modelDefinition.RetrieveProcessModel();

                var queryServiceUsageProcessNodeVisitor =
                    new QueryServiceUsageProcessNodeVisitor(this.queryServiceUsageSearchCriterion);

                foreach (IProcessNode node in processGraph.Nodes)
                {
                    node.Accept(queryServiceUsageProcessNodeVisitor);
                }

                // Check the expressions present in each of the input data items
                var expressionVisitingProcessNodeVisitor = new ExpressionVisitingProcessNodeVisitor(
                    (expression, location) =>
                        {
                            return new QueryServiceUsageExpressionVisitor(
                                this.queryServiceUsageSearchCriterion,
                                expression,
                                location);
                        });

                // A second full pass over the nodes. Each visitor collects into its own
                // FoundUsages, so results from the two passes are only combined below.
                foreach (IProcessNode node in processGraph.Nodes)
                {
                    node.Accept(expressionVisitingProcessNodeVisitor);
                }

                // Check the query service being used from its meta data ie its type
                var foundUsages = new List<IFoundUsage>(queryServiceUsageProcessNodeVisitor.FoundUsages);

                // Appended after the node usages, so callers see node usages before expression
                // usages and variable usages last.
                foundUsages.AddRange(expressionVisitingProcessNodeVisitor.FoundUsages);

                foreach (var variableDefinition in modelDefinition.RetrieveInputOutputVariables().AsNullSafe())
                {
                    UsageType usageType;
                    IQueryServiceDefinition queryServiceDefinition;

                    // The criterion both tests the variable's data type and returns the matched
                    // definition. That definition, not the process, goes into the usage, with a
                    // location that names both the process and the variable.
                    if (this.queryServiceUsageSearchCriterion.IsMatch(
                        variableDefinition.DataType,
                        out usageType,
                        out queryServiceDefinition))
                    {
                        foundUsages.Add(
                            new QueryServiceUsage(
                                queryServiceDefinition,
                                new ProcessParameterUsageLocation(modelDefinition, variableDefinition),
                                usageType));
                    }
                }

                return foundUsages;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding queryService usages in [{0}]", modelDefinition);

                throw;
            }
        }
    }
}
