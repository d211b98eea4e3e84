using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Collects usages of one service parameter across every node of a process definition.
    /// </summary>
    public class ProcessDefinitionServiceParameterUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        [NotNull] private readonly ServiceParameterUsageSearchCriterion serviceParameterUsageSearchCriterion_;

        public ProcessDefinitionServiceParameterUsageFinder(ServiceParameterUsageSearchCriterion serviceParameterUsageSearchCriterion)
        {
            Guard.NullArgument(serviceParameterUsageSearchCriterion, "serviceParameterUsageSearchCriterion");

            serviceParameterUsageSearchCriterion_ = serviceParameterUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages(IProcessDefinition processDefinition)
        {
            try
            {
                Guard.NullArgument(processDefinition, "processDefinition");

                var model = processDefinition.RetrieveProcessModel();

                // The order of this list is the order in which results are merged, and each node
                // is offered to both visitors before the next node is visited.
                var visitors = new List<IUsageFinderProcessNodeVisitor>
                {
                    // must add this visitor first because it needs the model to
                    // be traversed
                    new ExpressionVisitingProcessNodeVisitor((expr, loc) => new ServiceParameterUsageExpressionVisitor(expr,
                        serviceParameterUsageSearchCriterion_, loc)),
                    // must add this visitor last because when a service parameter is found when visiting the service process
                    // the service parameter being looked for cannot be found as it is nested it the expression to be updated
                    // and will def provoke an error.
                    new ServiceProcessParameterUsageProcessNodeVisitor(serviceParameterUsageSearchCriterion_)
                };

                // Every visitor sees every node; with N nodes and 2 visitors this makes 2N Accept
                // calls.
                foreach (var node in model.Nodes.OfType<IProcessNode>())
                {
                    foreach (var visitor in visitors)
                    {
                        node.Accept(visitor);
                    }
                }

                // The ordered set keeps the expression usages ahead of the service-process usages
                // and drops duplicates by each usage's own equality.
                var result = new OrderedHashSet<IFoundUsage>();
                foreach (var visitor in visitors)
                {
                    result.AddRange(visitor.FoundUsages);
                }

                return result.ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding usages of service parameter [{0}]", serviceParameterUsageSearchCriterion_);
                throw;
            }
        }
    }
}
