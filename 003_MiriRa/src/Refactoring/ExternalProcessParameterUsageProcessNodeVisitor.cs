using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Class visiting a process node finding external process parameter usage.
    /// </summary>
    public class ExternalProcessParameterUsageProcessNodeVisitor : ProcessContainerProcessNodeVisitor
    {
        #region Fields

        /// <summary>
        /// Usages are kept in first-found order, and the same usage is not added twice.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage> m_ExternalProcessUsages;
        private readonly ExternalProcessParameterUsageSearchCriterion m_ParameterUsageSearchCriterion;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets all the usages.
        /// </summary>
        public override OrderedHashSet<IFoundUsage> FoundUsages => this.m_ExternalProcessUsages;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessParameterUsageProcessNodeVisitor"/> class.
        /// </summary>
        /// <param name="parameterUsageSearchCriterion">The search criterion.</param>
        public ExternalProcessParameterUsageProcessNodeVisitor([NotNull] ExternalProcessParameterUsageSearchCriterion parameterUsageSearchCriterion)
        {
            this.m_ExternalProcessUsages = new OrderedHashSet<IFoundUsage>();

            Guard.NullArgument(parameterUsageSearchCriterion, nameof(parameterUsageSearchCriterion));

            this.m_ParameterUsageSearchCriterion = parameterUsageSearchCriterion;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Visits the create UI parameters node.
        /// </summary>
        /// <param name="createUiParametersNode">The create UI parameters node.</param>
        public override void Visit(CreateUiParametersNode createUiParametersNode)
        {
        }

        /// <summary>
        /// Visits the execute process node.
        /// </summary>
        /// <param name="executeProcessNode">The execute process node.</param>
        public override void Visit(ExecuteProcessNode executeProcessNode)
        {
        }

        /// <summary>
        /// Visits the run event node.
        /// </summary>
        /// <param name="runEventNode">The run event node.</param>
        public override void Visit(RunEventNode runEventNode)
        {
        }

        /// <summary>
        /// Visits the run asynchronous event node.
        /// </summary>
        /// <param name="runAsynchronousEventNode">The run asynchronous event node.</param>
        public override void Visit(RunAsynchronousEventNode runAsynchronousEventNode)
        {
        }

        /// <summary>
        /// Visits the run web service node.
        /// </summary>
        /// <param name="runWebServiceNode">The run web service node.</param>
        public override void Visit(RunWebServiceNode runWebServiceNode)
        {
        }

        /// <summary>
        /// Visits the run external process node.
        /// </summary>
        /// <param name="runExternalProcessNode">The run external process node.</param>
        public override void Visit(RunExternalProcessNode runExternalProcessNode)
        {
            try
            {
                // A node whose external process is not set cannot refer to any of its parameters,
                // so it is skipped.
                if (runExternalProcessNode.ExternalProcessDefinition == null)
                {
                    return;
                }

                // Only input assignments with a non-empty value are counted; AsNullSafe makes a
                // null assignment list act as empty. An assignment whose value converts to empty
                // text is treated as unused.
                foreach (var entry in runExternalProcessNode.InputVariableAssignments.AsNullSafe().Where(entry => Convert.ToString(entry.Value).IsNotEmpty()))
                {
                    // The key of each assignment is the external process's parameter being
                    // assigned, and that is the name matched.
                    var callerLocalVariable = entry.Key;

                    findParameterUsage(runExternalProcessNode, callerLocalVariable);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting the [{0}]", runExternalProcessNode);
                throw;
            }
        }


        /// <summary>
        /// Visits the retrieve event parameters node.
        /// </summary>
        /// <param name="retrieveEventParametersNode">The retrieve event parameters node.</param>
        public override void Visit(RetrieveEventParametersNode retrieveEventParametersNode)
        {
        }

        /// <summary>
        /// Visits the schedule event node.
        /// </summary>
        /// <param name="scheduleEventNode">The schedule event node.</param>
        public override void Visit(ScheduleEventNode scheduleEventNode)
        {
        }

        /// <summary>
        /// Finds the parameter usage.
        /// </summary>
        /// <param name="runExternalProcessNode">The run external process node.</param>
        /// <param name="parameter">The parameter.</param>
        private void findParameterUsage(RunExternalProcessNode runExternalProcessNode, MiriRa.TypeDefinition.IVariableDefinition parameter)
        {
            var externalProcessDefinition = runExternalProcessNode.ExternalProcessDefinition;

            // Location type ProcessNode is the only one the criterion accepts, so node usages are
            // always reported as references.
            if (this.m_ParameterUsageSearchCriterion.IsMatch(externalProcessDefinition, parameter.MemberName, parameter.DataType, UsageLocationType.ProcessNode, out UsageType usageType))
            {
                this.m_ExternalProcessUsages.Add(new ExternalProcessParameterUsage(externalProcessDefinition, parameter, new ProcessNodeUsageLocation(runExternalProcessNode), usageType));
            }
        }

        #endregion Methods
    }
}
