/*
 * Collects the usages of one external process parameter within a single process definition.
 * FindUsages runs two visitors over each node of the definition's process model. One builds an
 * ExternalProcessParameterUsageExpressionVisitor through findUsages for the expressions it meets,
 * and the other inspects the input assignments of RunExternalProcessNode nodes. Both visitors
 * share the search criterion given to the constructor, and their results are merged after every
 * node has been visited.
 */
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
    /// Class representing a usage finder of an <see cref="IProcessDefinition"/>.
    /// </summary>
    public class ProcessDefinitionExternalProcessParameterUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        #region Fields

        /// <summary>
        /// The same criterion instance is given to both visitors and is also written to the failure
        /// log message.
        /// </summary>
        private readonly ExternalProcessParameterUsageSearchCriterion m_UsageSearchCriterion;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDefinitionExternalProcessParameterUsageFinder"/> class.
        /// </summary>
        /// <param name="externalProcessParameterUsageSearchCriterion">The external process parameter usage search criterion.</param>
        public ProcessDefinitionExternalProcessParameterUsageFinder(ExternalProcessParameterUsageSearchCriterion externalProcessParameterUsageSearchCriterion)
        {
            Guard.NullArgument(externalProcessParameterUsageSearchCriterion, nameof(externalProcessParameterUsageSearchCriterion));

            this.m_UsageSearchCriterion = externalProcessParameterUsageSearchCriterion;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Finds the usages.
        /// </summary>
        /// <param name="processDefinition">The process definition.</param>
        /// <returns>A list of found usages.</returns>
        public override IList<IFoundUsage> FindUsages(IProcessDefinition processDefinition)
        {
            try
            {
                Guard.NullArgument(processDefinition, nameof(processDefinition));

                // Nodes are read from the retrieved process model, not from the definition itself.
                var processModel = processDefinition.RetrieveProcessModel();
                // The order of this list fixes both the order in which each node is visited and
                // the order of the result, so expression usages come before run-node usages.
                // findUsages is passed as a factory, so a new expression visitor is built for each
                // containing expression and location.
                var usageFinderProcessNodeVisitors = new List<IUsageFinderProcessNodeVisitor>()
                                                     {
                                                         new ExpressionVisitingProcessNodeVisitor(findUsages),
                                                         new ExternalProcessParameterUsageProcessNodeVisitor(this.m_UsageSearchCriterion)
                                                     };

                // OfType drops entries that are not IProcessNode, null entries included, and an
                // empty model yields an empty result.
                foreach (var containedProcessNode in processModel.Nodes.OfType<IProcessNode>())
                {
                    foreach (var usageFinderProcessNodeVisitor in usageFinderProcessNodeVisitors)
                    {
                        containedProcessNode.Accept(usageFinderProcessNodeVisitor);
                    }
                }

                // The process node visitor gathers the usages from all nodes in its single
                // FoundUsages set, so the results are merged once, after the loop.
                var allUsages = new OrderedHashSet<IFoundUsage>();

                foreach (var usageFinderProcessNodeVisitor in usageFinderProcessNodeVisitors)
                {
                    // Each visitor's usages are added to the set in the order of the visitor list.
                    allUsages.AddRange(usageFinderProcessNodeVisitor.FoundUsages);
                }

                // The caller gets a new list copied from the set.
                return allUsages.ToList();
            }
            catch (Exception e)
            {
                // The criterion's ToString, which shows the external process and the parameter
                // name, identifies the search in the log before the exception is rethrown.
                ExceptionLogger.LogException(e, "finding usages of external process parameter [{0}]", this.m_UsageSearchCriterion);
                throw;
            }
        }

        /// <summary>
        /// Finds the usages.
        /// </summary>
        /// <param name="containingExpression">The containing expression.</param>
        /// <param name="usageLocation">The usage location</param>
        private IUsageExpressionVisitor findUsages(IExpression containingExpression, IUsageLocation usageLocation)
            => new ExternalProcessParameterUsageExpressionVisitor(containingExpression, this.m_UsageSearchCriterion, usageLocation);

        #endregion Methods
    }
}
