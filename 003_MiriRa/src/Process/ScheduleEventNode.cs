/*
 * Defines a process-diagram node that records which process property to schedule as an event, its
 * event source, user, effective date and input variable assignments. Each setter skips equal
 * values and raises change notifications, including for computed display properties that read the
 * stored fields. Visitors reach the node through Accept, which logs failures before rethrowing
 * them.
 */
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public sealed class ScheduleEventNode : NestableNode, IProcessExecutionNode
    {
        /// <summary>
        /// Creates the node without connection points; only the diagram-context constructor below
        /// calls CreateConnectionPoints.
        /// </summary>
        public ScheduleEventNode()
        {
        }

        public ScheduleEventNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        public ProcessEntityDefinitionProperty ProcessProperty
        {
            get => _processProperty;
            set
            {
                // Setters return early on equal values, so assigning the current value raises no
                // change notification.
                if (Equals(_processProperty, value))
                {
                    return;
                }

                _processProperty = value;
                // HasNavigationMenuItems and DefaultNodeText are both computed from
                // ProcessProperty, so listeners are told they may have changed too.
                OnPropertyChanged(nameof(HasNavigationMenuItems));
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(ProcessProperty));
            }
        }

        public override string FriendlyName => "Schedule Event";

        public override string DefaultNodeText
        {
            get
            {
                // Until both the event source and the process property are set, the text falls
                // back to FriendlyName, "Schedule Event".
                return EventSourceVariable != null && ProcessProperty != null
                    ? $"Schedule {StringUtil.AddSpaceBeforeUppercase(ProcessProperty.Name)} as an event on {ExpressionFriendlyNameRetriever.RetrieveFriendlyName(EventSourceVariable)}"
                    : FriendlyName;
            }
        }

        /// <summary>
        /// Reads the build context of the global current project, so ProjectDefinition.Current must
        /// be available whenever a process property is set.
        /// </summary>
        public override bool HasNavigationMenuItems => ProcessProperty != null && ProcessProperty.ProcessDefinition.GetHasDerivedProcessDefinitions(ProjectDefinition.Current.BuildContext);

        public IExpression EventSourceVariable
        {
            get => _eventSourceVariable;
            set
            {
                if (Equals(_eventSourceVariable, value))
                {
                    return;
                }

                _eventSourceVariable = value;
                // Only the node text depends on the event source; navigation items do not.
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(EventSourceVariable));
            }
        }

        public IExpression UserVariable
        {
            get => _userVariable;
            set
            {
                if (Equals(_userVariable, value))
                {
                    return;
                }

                _userVariable = value;
                OnPropertyChanged(nameof(UserVariable));
            }
        }

        public IExpression EffectiveDate
        {
            get => _effectiveDate;
            set
            {
                if (Equals(_effectiveDate, value))
                {
                    return;
                }

                _effectiveDate = value;
                OnPropertyChanged(nameof(EffectiveDate));
            }
        }

        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments
        {
            get => _inputVariableAssignments;
            set
            {
                // Dictionary does not override Equals, so this is a reference check: changing the
                // same dictionary and assigning it back raises no notification.
                if (Equals(InputVariableAssignments, value))
                {
                    return;
                }

                _inputVariableAssignments = value;
                OnPropertyChanged(nameof(InputVariableAssignments));
            }
        }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (System.Exception ex)
            {
                // The failure is logged with this node, and the bare throw rethrows it with its
                // original stack trace.
                ExceptionLogger.LogException(ex, "processing node [{0}]", this);
                throw;
            }
        }

        private ProcessEntityDefinitionProperty _processProperty;
        private IExpression _eventSourceVariable;
        private IExpression _userVariable;
        private IExpression _effectiveDate;
        private Dictionary<IVariableDefinition, IExpression> _inputVariableAssignments;
    }
}
