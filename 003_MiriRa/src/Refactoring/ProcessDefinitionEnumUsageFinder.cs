/*
 * Finds references to one enum entry across every node of a process model. A single node visitor
 * is shared by all nodes. For each containing expression and location it hands over, that visitor
 * builds an EnumUsageExpressionVisitor using this finder's criterion. The usages gathered are
 * returned as a new list.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Process;
    using Common;
    using Renravel.Common.Utility;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class ProcessDefinitionEnumUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly EnumUsageSearchCriterion usageSearchCriterion;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProcessDefinitionEnumUsageFinder(EnumUsageSearchCriterion enumUsageSearchCriterion)
        {
            this.usageSearchCriterion = enumUsageSearchCriterion;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IFoundUsage> FindUsages(IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                // The process model is retrieved from the definition before any node is visited.
                var processModel = modelDefinition.RetrieveProcessModel();

                // The factory receives a containing expression and a usage location, the two
                // per-site arguments of the EnumUsageExpressionVisitor constructor; the criterion
                // is shared.
                var usageVisitor = new ExpressionVisitingProcessNodeVisitor((e, l) => new EnumUsageExpressionVisitor(e, this.usageSearchCriterion, l));
                foreach (IProcessNode processNode in processModel.Nodes)
                {
                    processNode.Accept(usageVisitor);
                }

                // Copies the accumulated usages into a fresh List so the caller receives a mutable
                // list of its own.
                return (from u in usageVisitor.FoundUsages select u).ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages of member [{0}]", this.usageSearchCriterion);

                throw;
            }
        }
    }
}
