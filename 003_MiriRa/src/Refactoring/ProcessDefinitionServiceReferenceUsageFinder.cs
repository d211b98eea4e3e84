namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.DataTransfer;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.WebService;

    /// <summary>
    /// Implements a usage finder for <see cref="IProcessDefinition">process definitions</see>.
    /// </summary>
    public class ProcessDefinitionServiceReferenceUsageFinder : ModelDefinitionUsageFinder<IProcessDefinition>
    {
        /// <summary>
        /// The criterion is not checked for null; every search step relies on it.
        /// </summary>
        private readonly ServiceReferenceUsageSearchCriterion m_ServiceReferenceUsageSearchCriterion;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDefinitionServiceReferenceUsageFinder"/> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The service reference usage search criterion.</param>
        public ProcessDefinitionServiceReferenceUsageFinder(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion)
        {
            m_ServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        /// <summary>
        /// Finds usages of the <see cref="IServiceReferenceDefinition"/> defined by the <see cref="SearchCriterion"/>
        /// in the specified <see cref="IProcessDefinition"/>.
        /// </summary>
        /// <param name="modelDefinition">The process definition.</param>
        /// <returns>
        /// A list of usages found.
        /// </returns>
        public override IList<IFoundUsage> FindUsages([NotNull] IProcessDefinition modelDefinition)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));

                // Both passes below walk the same process model, so it is fetched once.
                var processModel = modelDefinition.RetrieveProcessModel();
                var processNodeVisitor = new ServiceReferenceUsageProcessNodeVisitor(m_ServiceReferenceUsageSearchCriterion);
                foreach (IProcessNode node in processModel.Nodes)
                {
                    // First pass: the node visitor finds direct references held by the nodes.
                    node.Accept(processNodeVisitor);
                }

                // Second pass: each expression in a node gets a fresh expression visitor bound to
                // that expression and its location.
                var usageExpressionVisitingProcessNodeVisitor = new ExpressionVisitingProcessNodeVisitor(delegate(IExpression expression, IUsageLocation location)
                {
                    return new ServiceReferenceUsageExpressionVisitor(m_ServiceReferenceUsageSearchCriterion, expression, location);
                });
                foreach (IProcessNode node in processModel.Nodes)
                {
                    node.Accept(usageExpressionVisitingProcessNodeVisitor);
                }

                // Node matches come first, then expression matches, then parameters and
                // originator, in that order; duplicates across steps are not removed.
                var foundUsages = new List<IFoundUsage>(processNodeVisitor.FoundUsages);
                foundUsages.AddRange(usageExpressionVisitingProcessNodeVisitor.FoundUsages);

                LookForParameters(modelDefinition, foundUsages);
                LookForDataTransferDefinitionOriginators(modelDefinition, foundUsages);

                return foundUsages;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding service reference usages in [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Looks for data transfer definitions with an originate specified.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="foundUsages"> The list of found usages.</param>
        private void LookForDataTransferDefinitionOriginators(IProcessDefinition modelDefinition, List<IFoundUsage> foundUsages)
        {
            // Mirrors the data transfer process finder, but without the classification check, so
            // any process owned by a data transfer is covered.
            var dataTransferDefinition = modelDefinition.Owner as IDataTransferDefinition;
            if (dataTransferDefinition != null)
            {
                var serviceReference = dataTransferDefinition.Originator as IServiceReferenceDefinition;
                UsageType usageType;
                if (serviceReference != null
                    && m_ServiceReferenceUsageSearchCriterion.IsMatch(serviceReference, UsageLocationType.ProcessDefinition, out usageType))
                {
                    foundUsages.Add(new ServiceReferenceUsage(serviceReference, new ProcessDefinitionUsageLocation(modelDefinition), usageType));
                }
            }
        }

        /// <summary>
        /// Looks for parameters in a process definition.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        /// <param name="foundUsages">The list of found usages.</param>
        private void LookForParameters(IProcessDefinition modelDefinition, List<IFoundUsage> foundUsages)
        {
            // A null parameter list is treated as empty.
            var processParameters = modelDefinition.RetrieveInputOutputVariables().AsNullSafe();
            foreach (var processParameter in processParameters)
            {
                UsageType usageType;
                IDataTransferDefinition foundDataTransferDefinition;
                if (m_ServiceReferenceUsageSearchCriterion.IsDataTransferMatch(processParameter.DataType, out usageType, out foundDataTransferDefinition))
                {
                    // The reported reference is always the one sought, since the parameter only
                    // carries a data type from it.
                    foundUsages.Add(new ServiceReferenceUsage(m_ServiceReferenceUsageSearchCriterion.ServiceReferenceToFind, new ProcessParameterUsageLocation(modelDefinition, processParameter), usageType));
                }
            }
        }
    }
}
