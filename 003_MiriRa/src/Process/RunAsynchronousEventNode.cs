/*
 * Holds the settings of a process diagram node that starts another process asynchronously on an
 * entity: the target process property, the event source expression, an effective date, an optional
 * priority and input variable assignments. Each setter stores its value and raises change
 * notifications. ProcessProperty and EventSourceVariable also refresh DefaultNodeText, which is
 * built from both. Accept hands the node to a visitor.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using MiriRa.Common;

namespace MiriRa.Process
{
    public sealed class RunAsynchronousEventNode : NestableNode, IProcessExecutionNode
    {
        private ProcessEntityDefinitionProperty _processProperty;

        public ProcessEntityDefinitionProperty ProcessProperty
        {
            get { return _processProperty; }
            set
            {
                // Setting the same value again returns early, so no change events fire.
                // DefaultNodeText is raised again here because its text names the process
                // property.
                if (Equals(_processProperty, value)) return;

                _processProperty = value;
                OnPropertyChanged(nameof(HasNavigationMenuItems));
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(ProcessProperty));
            }
        }

        public override string FriendlyName => "Run Asynchronous";

        public override string DefaultNodeText
        {
            get
            {
                // The descriptive text needs both parts, and with either one missing it falls back
                // to FriendlyName. The process name goes through
                // StringUtil.AddSpaceBeforeUppercase and the source through the expression
                // friendly-name lookup.
                if (EventSourceVariable != null && ProcessProperty != null)
                    return string.Format("{0} as an event on {1} asynchronously",
                                         StringUtil.AddSpaceBeforeUppercase(ProcessProperty.Name), ExpressionFriendlyNameRetriever.RetrieveFriendlyName(EventSourceVariable, false));

                return FriendlyName;
            }
        }

        private IExpression _eventSourceVariable;

        public IExpression EventSourceVariable
        {
            get { return _eventSourceVariable; }
            set
            {
                if (Equals(_eventSourceVariable, value)) return;

                _eventSourceVariable = value;
                OnPropertyChanged(nameof(DefaultNodeText));
                OnPropertyChanged(nameof(EventSourceVariable));
            }
        }

        private IExpression _effectiveDate;

        public IExpression EffectiveDate
        {
            get { return _effectiveDate; }
            set
            {
                if (Equals(_effectiveDate, value)) return;

                _effectiveDate = value;
                OnPropertyChanged(nameof(EffectiveDate));
            }
        }

        private IExpression _executionPriority;

        public IExpression ExecutionPriority
        {
            get { return _executionPriority; }
            set
            {
                if (Equals(_executionPriority, value)) return;

                _executionPriority = value;
                OnPropertyChanged(nameof(ExecutionPriority));
            }
        }

        private Dictionary<IVariableDefinition, IExpression> _inputVariableAssignments;

        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments
        {
            get { return _inputVariableAssignments; }
            set
            {
                // Dictionary does not override Equals, so this compares references. Assigning a
                // different dictionary instance raises the event, while editing the current
                // dictionary in place raises nothing.
                if (Equals(InputVariableAssignments, value)) return;

                _inputVariableAssignments = value;
                OnPropertyChanged(nameof(InputVariableAssignments));
            }
        }

        /// <summary>
        /// Unlike the constructor that takes a diagram context, this one creates no connection
        /// points.
        /// </summary>
        public RunAsynchronousEventNode()
        {
        }

        public RunAsynchronousEventNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                processNodeVisitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The failure is logged with this node for context, then rethrown with a bare
                // throw, so the caller keeps the original stack trace.
                ExceptionLogger.LogException(exception, "processing node [{0}]", this);
                throw;
            }
        }
    }
}
