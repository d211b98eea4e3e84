/*
 * Searches one process definition for expressions that use a member matching a member-usage
 * criterion. FindUsages loads the process model, sends one node visitor through every node and
 * reads back what that visitor collected. CreateExpressionVisitor is handed to that visitor as the
 * factory for a member-usage expression visitor per expression and location. When the location is
 * a select-options node, that node's source type is passed along as the context for matching
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ProcessDefinitionMemberUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly MemberUsageSearchCriterion m_MemberUsageSearchCriterion;

        public ProcessDefinitionMemberUsageFinder(MemberUsageSearchCriterion memberUsageSearchCriterion)
        {
            // A null criterion is rejected up front. The same criterion is shared by every
            // expression visitor this finder creates.
            Guard.NullArgument(memberUsageSearchCriterion, "memberUsageSearchCriterion");
            m_MemberUsageSearchCriterion = memberUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages(IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                var diagramModel = modelDefinition.RetrieveProcessModel();
                var expressionVisitingProcessNodeVisitor =
                    new ExpressionVisitingProcessNodeVisitor(CreateExpressionVisitor);
                foreach (IProcessNode diagramModelNode in diagramModel.Nodes)
                {
                    diagramModelNode.Accept(expressionVisitingProcessNodeVisitor);
                }

                // ToList copies the collected usages into a new list for the caller.
                return expressionVisitingProcessNodeVisitor.FoundUsages.ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding usages of member [{0}]", m_MemberUsageSearchCriterion);
                throw;
            }
        }

        private IUsageExpressionVisitor CreateExpressionVisitor(IExpression expression, IUsageLocation usageLocation)
        {
            ITypeDefinition contextTypeDefinition = null;
            // The context stays null for any other location, including node locations whose node
            // is not a select-options node.
            if (usageLocation as ProcessNodeUsageLocation is ProcessNodeUsageLocation processNodeUsageLocation &&
                processNodeUsageLocation.Location is SelectOptionsNode selectOptionsNode)
            {
                contextTypeDefinition = selectOptionsNode.SourceTypeDefinition;
            }

            return new MemberUsageExpressionVisitor(expression, m_MemberUsageSearchCriterion, usageLocation,
                contextTypeDefinition);
        }
    }
}
