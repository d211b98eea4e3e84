/*
 * Finds where a process definition uses the searched entity, in four passes that share one
 * EntityUsageSearchCriterion. The passes are a node visitor over the diagram's nodes, an
 * expression-visiting pass over the same nodes, a data-type check of each input/output variable,
 * and a check of the entity that owns the process. Results are concatenated in that order, with no
 * de-duplication across passes.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Searches for entity usages in a process definition's nodes, input/output variables, and process controller data type 
    /// that match specified entity search criterion.
    /// </summary>
    public class ProcessDefinitionEntityUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly EntityUsageSearchCriterion _entityUsageSearchCriterion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDefinitionEntityUsageFinder" /> class using the specified entity usage match
        /// criterion.
        /// </summary>
        /// <param name="entityUsageSearchCriterion">Specify the entity usage match criterion.</param>
        public ProcessDefinitionEntityUsageFinder(EntityUsageSearchCriterion entityUsageSearchCriterion)
        {
            _entityUsageSearchCriterion = entityUsageSearchCriterion;
        }

        /// <summary>
        /// Overridden. See <see cref="IModelDefinitionUsageFinder.FindUsages" />.
        /// </summary>
        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                IProcessDiagramModel diagramModel = modelDefinition.RetrieveProcessModel();
                // In the first pass, the node visitor collects usages found directly on nodes. Its
                // FoundUsages are read only after every node has accepted it.
                var entityUsageProcessNodeVisitor = new EntityUsageProcessNodeVisitor(_entityUsageSearchCriterion);
                foreach (IProcessNode node in diagramModel.Nodes)
                {
                    node.Accept(entityUsageProcessNodeVisitor);
                }

                // The second pass walks the nodes again so that each expression gets its own
                // EntityUsageExpressionVisitor. The visitor is built by the factory below, which
                // binds the expression and its location to the shared criterion.
                var expressionVisitingProcessNodeVisitor =
                    new ExpressionVisitingProcessNodeVisitor(createEntityUsageExpressionVisitor);
                foreach (IProcessNode node in diagramModel.Nodes)
                {
                    node.Accept(expressionVisitingProcessNodeVisitor);
                }

                var results = new List<IFoundUsage>(entityUsageProcessNodeVisitor.FoundUsages);
                results.AddRange(expressionVisitingProcessNodeVisitor.FoundUsages);

                var variables =
                    modelDefinition.RetrieveInputOutputVariables()
                        .AsNullSafe();
                foreach (IVariableDefinition variable in variables)
                {
                    UsageType usageType;
                    IEntityDefinition matchingEntityDefinition;
                    // This is the same type test used for parameters: Explicit when the variable's
                    // inner type is the entity's type, and Descendant when it is a descendant
                    // type. The location records both the process and the variable.
                    if (_entityUsageSearchCriterion.IsMatch(variable.DataType, out usageType,
                        out matchingEntityDefinition))
                    {
                        results.Add(new EntityUsage(matchingEntityDefinition,
                            new ProcessParameterUsageLocation(modelDefinition, variable), usageType));
                    }
                }

                // A process owned by an entity counts as a usage. With the ProcessDefinition
                // location type, IsMatch gives Explicit when the owner is the searched entity and
                // Descendant when the owner is in its descendant set. For example, owner B derived
                // from A, under a criterion for A, gives Descendant.
                var entityDefinition = modelDefinition.Owner as IEntityDefinition;
                if (entityDefinition != null)
                {
                    UsageType usageType;
                    if (_entityUsageSearchCriterion.IsMatch(entityDefinition,
                        UsageLocationType.ProcessDefinition, out usageType))
                    {
                        results.Add(new EntityUsage(entityDefinition,
                            new ProcessDefinitionUsageLocation(modelDefinition), usageType));
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding entity usages in [{0}]", modelDefinition);
                throw;
            }
        }

        private IUsageExpressionVisitor createEntityUsageExpressionVisitor(IExpression expression,
            IUsageLocation usageLocation)
            => new EntityUsageExpressionVisitor(_entityUsageSearchCriterion, expression, usageLocation);
    }
}
