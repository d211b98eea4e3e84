using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Visits process nodes and collects the web-service parameters that a RunWebServiceNode
    /// assigns and that match the search criterion. Every node type except RunWebServiceNode is a
    /// no-op here.
    /// </summary>
    public class ServiceProcessParameterUsageProcessNodeVisitor : ProcessContainerProcessNodeVisitor
    {
        /// <summary>
        /// An ordered set, so a parameter found twice at the same node is kept once and results
        /// keep discovery order.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> found;
        private readonly ServiceParameterUsageSearchCriterion parameterUsageSearchCriterion;

        /// <summary>
        /// Gets the found usages
        /// </summary>
        public override OrderedHashSet<IFoundUsage> FoundUsages
        {
            get
            {
                return found;
            }
        }

        /// <summary>
        ///   Constructor
        /// </summary>
        ///   <param name="parameterUsageSearchCriterion">A non-null <see cref="ServiceParameterUsageSearchCriterion"/></param>
        public ServiceProcessParameterUsageProcessNodeVisitor([NotNullAttribute] ServiceParameterUsageSearchCriterion parameterUsageSearchCriterion)
        {
            // Assigned before the guard, so FoundUsages is never null, even while the constructor
            // is throwing.
            found = new OrderedHashSet<IFoundUsage>();
            Guard.NullArgument(parameterUsageSearchCriterion, nameof(parameterUsageSearchCriterion));

            this.parameterUsageSearchCriterion = parameterUsageSearchCriterion;
        }

        /// <summary>
        /// Visits a <see cref="CreateUiParametersNode"/>
        /// </summary>
        /// <param name="createUiParametersNode">A nullable <see cref="CreateUiParametersNode"/> object .</param>
        public override void Visit(CreateUiParametersNode createUiParametersNode)
        {
        }

        /// <summary>
        /// Visits a <see cref="ExecuteProcessNode"/>
        /// </summary>
        /// <param name="executeProcessNode">A nullable <see cref="ExecuteProcessNode"/> object .</param>
        public override void Visit(ExecuteProcessNode executeProcessNode)
        {
        }

        /// <summary>
        /// Visits a <see cref="RunEventNode"/>
        /// </summary>
        /// <param name="runEventNode">A nullable <see cref="RunEventNode"/> object .</param>
        public override void Visit(RunEventNode runEventNode)
        {
        }

        /// <summary>
        /// Visits a <see cref="RunAsynchronousEventNode"/>
        /// </summary>
        /// <param name="runAsynchronousEventNode">A nullable <see cref="RunAsynchronousEventNode"/> object .</param>
        public override void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
        }

        /// <summary>
        /// Visits a <see cref="RunWebServiceNode"/>
        /// </summary>
        /// <param name="runWebServiceNode">A <see cref="RunWebServiceNode"/> object .</param>
        public override void Visit(RunWebServiceNode runWebServiceNode)
        {
            try
            {
                // A node that has no service process bound has no parameters to report, so it is
                // skipped rather than matched against a null definition.
                if (runWebServiceNode.ServiceProcessDefinition == null)
                {
                    return;
                }

                // Input and output assignments are merged, so a parameter used in both directions
                // becomes one entry. An assignment whose value converts to an empty or null string
                // counts as unused and is ignored.
                foreach (var entry in runWebServiceNode.InputVariableAssignments.Union(runWebServiceNode.OutputVariableAssignments).AsNullSafe().Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
                {
                    var parameterDefinition = entry.Key;
                    AddParameterUsage(runWebServiceNode, parameterDefinition);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged with the node for context and then rethrown, so callers
                // still see the original exception.
                ExceptionLogger.LogException(ex, "visiting the [{0}]", runWebServiceNode);
                throw;
            }
        }

        /// <summary>
        /// Visits a <see cref="RunExternalProcessNode"/>
        /// </summary>
        /// <param name="runExternalProcessNode">A nullable <see cref="RunExternalProcessNode"/> object .</param>
        public override void Visit(RunExternalProcessNode runExternalProcessNode)
        {
        }

        /// <summary>
        /// Visits a <see cref="RetrieveEventParametersNode"/>
        /// </summary>
        /// <param name="retrieveEventParametersNode">A nullable <see cref="RetrieveEventParametersNode"/> object .</param>
        public override void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
        }

        /// <summary>
        /// Visits a <see cref="ScheduleEventNode"/>
        /// </summary>
        /// <param name="scheduleEventNode">A nullable <see cref="ScheduleEventNode"/> object .</param>
        public override void Visit(ScheduleEventNode scheduleEventNode)
        {
        }

        /// <summary>
        /// The criterion decides both whether the parameter matches and which UsageType the result
        /// gets, so only matches are added.
        /// </summary>
        private void AddParameterUsage(RunWebServiceNode runWebServiceNode, IVariableDefinition parameterDefinition)
        {
            var serviceProcessDefinition = runWebServiceNode.ServiceProcessDefinition;
            UsageType usageType;
            if (parameterUsageSearchCriterion.IsMatch(serviceProcessDefinition, parameterDefinition.MemberName, parameterDefinition.DataType, UsageLocationType.ProcessNode, out usageType))
            {
                found.Add(new ServiceProcessParameterUsage(serviceProcessDefinition, parameterDefinition, new ProcessNodeUsageLocation(runWebServiceNode), usageType));
            }
        }
    }
}
