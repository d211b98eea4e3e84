using System;
using System.Collections.Generic;

using ExceptionLogger = Renravel.Common.ExceptionLogger;
using Guard = Renravel.Common.Utility.Guard;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using Attribute = Renravel.Common.Attribute;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents a <see cref="IModelDefinitionUsageFinder"/> for finding model references within a <see cref="IProcessDefinition"/>.
    /// </summary>
    public class ProcessDefinitionViewElementContainerNodeUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        #region Variables

        private readonly ViewElementContainerNodeUsageSearchCriterion searchCriterion;

        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets the <see cref="ModelType"/>s that the <see cref="IModelDefinitionUsageFinder"/> can find usages for.
        /// </summary>
        public override ModelType[] ModelTypes
        {
            // A new array is returned on each get. A caller that changes the array cannot change
            // what this finder reports for later callers.
            get { return new[] {ModelType.Process}; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="searchCriterion">The <see cref="ViewElementContainerNodeUsageSearchCriterion" /> that will be used in the view element container node usage search.</param>
        public ProcessDefinitionViewElementContainerNodeUsageFinder(ViewElementContainerNodeUsageSearchCriterion searchCriterion)
        {
            // The criterion is stored without a null check. It is shared by every expression
            // visitor this finder creates.
            this.searchCriterion = searchCriterion;
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Finds all occurrences of model references.
        /// </summary>
        /// <param name="modelDefinition">The <see cref="IModelDefinition"/> containing the model to find references on.</param>
        /// <returns>A list of <see cref="IFoundUsage"/> that represent each individual found model reference.</returns>
        public override IList<IFoundUsage> FindUsages(IProcessDefinition modelDefinition)
        {
            try
            {
                var searchResults = new List<IFoundUsage>();

                // The nodes are walked on the process model returned by RetrieveProcessModel, not
                // on the definition itself.
                var view = modelDefinition.RetrieveProcessModel();
                // The factory lambda runs once per expression that the node visitor reaches. It
                // captures modelDefinition and searchCriterion so each expression visitor can
                // record its root expression and its location.
                var visitor = new ExpressionVisitingProcessNodeVisitor((expr, location) => new ViewElementContainerNodeUsageExpressionVisitor(expr, searchCriterion, modelDefinition, location));

                // A single visitor instance is used for every node, so its FoundUsages builds up
                // across the whole process. Nodes are visited in the order of view.Nodes.
                foreach (IProcessNode node in view.Nodes)
                {
                    node.Accept(visitor);
                }

                // The results are copied into a new list. The caller gets a mutable list that is
                // separate from the visitor's own collection.
                searchResults.AddRange(visitor.FoundUsages);

                return searchResults;
            }
            catch (Exception ex)
            {
                // Both the criterion and the definition are logged for context, and the exception
                // is rethrown unchanged.
                ExceptionLogger.LogException(ex, "finding view element container node for [{0}] usages in [{1}]", searchCriterion, modelDefinition);
                throw;
            }
        }
        #endregion Methods
    }
}
