/*
 * Collects the usages of a searched data transfer definition inside a process definition.
 * FindUsages runs two visitor passes over the process model's nodes: one finds usages on the nodes
 * themselves and the other finds usages inside their expressions. It then checks the data types of
 * the input and output variables, and finally whether the process's owner is a matching data
 * transfer. Results keep that order: node hits, expression hits, variable hits, owner hit.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ProcessDefinitionDataTransferUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        private readonly DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion;

        public ProcessDefinitionDataTransferUsageFinder(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion)
        {
            this.dataTransferUsageSearchCriterion = dataTransferUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");

                // search expressions
                var processDiagramModel = modelDefinition.RetrieveProcessModel();

                var dataTransferUsageProcessNodeVisitor = new DataTransferUsageProcessNodeVisitor(this.dataTransferUsageSearchCriterion);

                // OfType keeps only nodes that implement IProcessNode; any other element in Nodes
                // is not visited.
                foreach (var node in processDiagramModel.Nodes.OfType<IProcessNode>())
                {
                    node.Accept(dataTransferUsageProcessNodeVisitor);
                }

                // For each expression and its location, the factory builds a new
                // DataTransferUsageExpressionVisitor that shares the one search criterion; the
                // collected usages are read back later through FoundUsages.
                var expressionVisitingProcessNodeVisitor = new ExpressionVisitingProcessNodeVisitor((expression, location) => new DataTransferUsageExpressionVisitor(this.dataTransferUsageSearchCriterion, expression, location));

                foreach (var node in processDiagramModel.Nodes.OfType<IProcessNode>())
                {
                    node.Accept(expressionVisitingProcessNodeVisitor);
                }

                // The visitors only accumulate, and their results are copied into the list here
                // after both passes finish.
                var foundUsages = new List<IFoundUsage>(dataTransferUsageProcessNodeVisitor.FoundUsages);
                foundUsages.AddRange(expressionVisitingProcessNodeVisitor.FoundUsages);

                // search inputs and outputs
                foreach (var variableDefinition in modelDefinition.RetrieveInputOutputVariables().AsNullSafe())
                {
                    UsageType usageType;
                    IDataTransferDefinition foundDataTransferDefinition;
                    if (this.dataTransferUsageSearchCriterion.IsMatch(variableDefinition.DataType, out usageType, out foundDataTransferDefinition))
                    {
                        foundUsages.Add(new DataTransferUsage(foundDataTransferDefinition, new ProcessParameterUsageLocation(modelDefinition, variableDefinition), usageType));
                    }
                }

                // When a data transfer definition owns the process, that owner is matched with
                // UsageLocationType.ProcessDefinition, and a hit is located at the process
                // definition as a whole.
                var dataTransferDefinition = modelDefinition.Owner as IDataTransferDefinition;
                if(dataTransferDefinition != null)
                {
                    UsageType usageType;
                    if (this.dataTransferUsageSearchCriterion.IsMatch(dataTransferDefinition,UsageLocationType.ProcessDefinition, out usageType))
                    {
                        foundUsages.Add(new DataTransferUsage(dataTransferDefinition, new ProcessDefinitionUsageLocation(modelDefinition), usageType));
                    }
                }

                return foundUsages;
            }
            catch (Exception e)
            {
                // This message names only the process definition, not the searched data transfer;
                // the exception is then rethrown unchanged.
                ExceptionLogger.LogException(e, "finding dataTransfer usages in [{0}]", modelDefinition);
                throw;
            }
        }
    }
}
