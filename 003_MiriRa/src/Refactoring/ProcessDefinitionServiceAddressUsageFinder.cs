/*
 * Collects service-address usages from every node of a process definition's diagram in two passes
 * over the same nodes. First, ServiceAddressUsageProcessNodeVisitor records nodes that call a
 * matching service process. Then ExpressionVisitingProcessNodeVisitor hands node expressions to a
 * ServiceAddressUsageExpressionVisitor built for each expression. Both passes share one criterion,
 * and the returned list holds node usages first, then expression usages.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class ProcessDefinitionServiceAddressUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion;

        public ProcessDefinitionServiceAddressUsageFinder(ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion)
        {
            this.serviceAddressUsageSearchCriterion = serviceAddressUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");

                var diagramModel = modelDefinition.RetrieveProcessModel();

                var serviceAddressUsageProcessNodeVisitor = new ServiceAddressUsageProcessNodeVisitor(serviceAddressUsageSearchCriterion);

                foreach (IProcessNode node in diagramModel.Nodes)
                {
                    node.Accept(serviceAddressUsageProcessNodeVisitor);
                }

                // The factory's two arguments become the root expression and usage location of
                // each new expression visitor, so every usage it reports points at that root and
                // location.
                var serviceAddressExpressionVisitor = new ExpressionVisitingProcessNodeVisitor(
                    (exp, l) => new ServiceAddressUsageExpressionVisitor(exp, serviceAddressUsageSearchCriterion, l));

                foreach (IProcessNode node in diagramModel.Nodes)
                {
                    node.Accept(serviceAddressExpressionVisitor);
                }

                // The two results are concatenated, not merged, so a node usage and an expression
                // usage from the same node can both appear.
                var foundUsages = new List<IFoundUsage>(serviceAddressUsageProcessNodeVisitor.FoundUsages);
                foundUsages.AddRange(serviceAddressExpressionVisitor.FoundUsages);

                return foundUsages;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding service address usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
