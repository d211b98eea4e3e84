/*
 * Scans process nodes for calls to a service process whose address satisfies a service-address
 * criterion, adding one ServiceAddressUsage per matching node to an ordered set. Only
 * RunWebServiceNode does any work; every other Visit overload is empty.
 * ProcessDefinitionServiceAddressUsageFinder creates one visitor per FindUsages call, passes every
 * node to it, and copies FoundUsages once all nodes have been visited.
 */
using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Process;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ServiceAddressUsageProcessNodeVisitor : IUsageFinderProcessNodeVisitor
    {
        /// <summary>
        /// Created once per visitor and only ever added to, so usages build up across every node
        /// visited.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> foundUsages;
        private readonly ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion;

        /// <summary>
        /// Returns the live set rather than a copy, so a caller reading it during a traversal sees
        /// only the nodes visited so far.
        /// </summary>
        public OrderedHashSet<IFoundUsage> FoundUsages
        {
            get { return foundUsages; }
        }

        public ServiceAddressUsageProcessNodeVisitor(ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion)
        {
            this.serviceAddressUsageSearchCriterion = serviceAddressUsageSearchCriterion;
            foundUsages = new OrderedHashSet<IFoundUsage>();
        }

        /// <summary>
        /// Nodes other than RunWebServiceNode add nothing here. Any address use inside their
        /// expressions is left to the separate expression pass that
        /// ProcessDefinitionServiceAddressUsageFinder runs over the same nodes.
        /// </summary>
        public void Visit(AssignNode assignNode)
        {
        }

        public void Visit(CreateNode createNode)
        {
        }

        public void Visit(CreateUiParametersNode createUiParametersNode)
        {
        }

        public void Visit(CustomIlNode customIlNode)
        {
        }

        public void Visit(DataLookupNode dataLookupNode)
        {
        }

        public void Visit(DecisionNode decisionNode)
        {
        }

        public void Visit(EndNode endNode)
        {
        }

        public void Visit(EvaluationNode evaluationNode)
        {
        }

        public void Visit(ExecuteProcessNode executeProcessNode)
        {
        }

        public void Visit(ListLookupNode listLookupNode)
        {
        }

        public void Visit(ListManagementNode listManagementNode)
        {
        }

        public void Visit(RaiseErrorsNode raiseErrorsNode)
        {
        }

        public void Visit(RepeatNode repeatNode)
        {
        }

        public void Visit(RunEventNode runEventNode)
        {
        }

        public void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
        }

        /// <summary>
        /// The node is both the caller being checked and the location recorded for any usage it
        /// produces.
        /// </summary>
        public void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                // A node with no service process chosen yields no usage.
                if (runWebServiceNode.ServiceProcessDefinition != null)
                {
                    ProcessNodeWithServiceProcessReference_Visit(runWebServiceNode.ServiceProcessDefinition, runWebServiceNode);
                }
            }
            catch (Exception ex)
            {
                // Logs the node that failed and rethrows, so the surrounding search stops with the
                // original exception.
                ExceptionLogger.LogException(ex, "finding usages in node [{0}]", runWebServiceNode);
                throw;
            }
        }

        /// <summary>
        /// Also left empty, so calls through RunExternalProcessNode are not reported by this
        /// visitor.
        /// </summary>
        public void Visit(RunExternalProcessNode runExternalProcessNode)
        {
        }

        public void Visit(ScheduleEventNode scheduleEventNode)
        {
        }

        public void Visit(StartNode startNode)
        {
        }

        public void Visit(TestConditionNode testConditionNode)
        {
        }

        public void Visit(TestDecisionNode testDecisionNode)
        {
        }

        public void Visit(ValidationNode validationNode)
        {
        }

        public void Visit(ReverseNode reverseNode)
        {
        }

        public void Visit(EventDataLookupNode eventDataLookupNode)
        {
        }

        public void Visit(PageInstructionNode pageInstructionNode)
        {
        }

        public void Visit(UiActionNode uiActionNode)
        {
        }

        public void Visit(SelectOptionsNode selectOptionsNode)
        {
        }

        public void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
        }

        public void Visit(SaveNode saveNode)
        {
        }

        public void Visit(CommentNode commentNode)
        {
        }

        public void Visit(CreateFromNode createFromNode)
        {
        }

        public void Visit(DeleteNode deleteNode)
        {
        }

        public void Visit(EventLookupNode eventLookupNode)
        {
        }

        /// <summary>
        /// The match uses the ProcessNode location type, so a calling node is recorded as a
        /// reference to the address, not as its definition. The usage location is the node, so
        /// each calling node gives its own usage.
        /// </summary>
        private void ProcessNodeWithServiceProcessReference_Visit([NotNull] IWebServiceProcessDefinition serviceProcessDefinition, [NotNull] IProcessNode executeProcessNode)
        {
            // Both the address behind the process reference and the service reference must be
            // present before the criterion is asked.
            var serviceAddress = serviceProcessDefinition.ServiceAddressProcessReference.ServiceAddress;
            var serviceReferenceDefinition = serviceProcessDefinition.ServiceReference;

            UsageType usageType;
            if (serviceAddress != null
                && serviceReferenceDefinition != null
                && serviceAddressUsageSearchCriterion.IsMatch(serviceReferenceDefinition, serviceAddress,
                                                              UsageLocationType.ProcessNode,
                                                              out usageType))
            {
                // The usage type comes from the criterion's out parameter, and the location wraps
                // the calling node rather than the service process definition.
                foundUsages.Add(new ServiceAddressUsage(serviceAddress, new ProcessNodeUsageLocation(executeProcessNode), usageType));
            }
        }
    }
}
