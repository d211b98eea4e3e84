/*
 * Holds the settings of a run-event step in a process diagram: the process property to run, the
 * event source variable, the run type, a view, a user variable, an effective date and input
 * variable assignments. Each setter returns early when the value is equal and otherwise raises
 * change notifications, including for the derived DefaultNodeText and HasNavigationMenuItems. The
 * node's data type comes from the chosen process property's process definition.
 */
using Renravel.Common;
using System;
using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Project;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;


namespace MiriRa.Process
{
	public sealed class RunEventNode : VariableOriginatorNode, IProcessExecutionNode
	{
		// Fields

		private ProcessEntityDefinitionProperty processProperty;
		private RunEventType runEventType;
		private IExpression eventSourceVariable;
		private IViewDefinition viewDefinition;
		private IExpression userVariable;
		private IExpression effectiveDate;
		private Dictionary<IVariableDefinition, IExpression> inputVariableAssignments;

		// Properties

		public ProcessEntityDefinitionProperty ProcessProperty
		{
			get { return processProperty; }
			set
			{
				// Setting an equal value raises no notifications.
				if (Equals(processProperty, value))
				{
					return;
				}

				processProperty = value;
				// HasNavigationMenuItems and DefaultNodeText both read ProcessProperty, so they
				// are notified together with it.
				OnPropertyChanged(nameof(HasNavigationMenuItems));
				OnPropertyChanged(nameof(DefaultNodeText));
				OnPropertyChanged(nameof(ProcessProperty));
			}
		}

		public override string FriendlyName
		{ get { return "Run Event"; } }

		public override string DefaultNodeText
		{
			get
			{
				// Both the property and the variable are needed for the descriptive text; if
				// either is null the text falls back to "Run Event".
				if (EventSourceVariable != null && ProcessProperty != null)
				{
					return string.Format("{0} as an event on {1}", ProcessProperty.Name.AddSpaceBeforeUppercase(), EventSourceVariable.RetrieveFriendlyName(false));
				}
				else
				{
					return FriendlyName;
				}
			}
		}

		/// <summary>
		/// Reads ProjectDefinition.Current, so it depends on a current project being set.
		/// </summary>
		public override bool HasNavigationMenuItems
		{ get { return ProcessProperty != null && ProcessProperty.ProcessDefinition.GetHasDerivedProcessDefinitions(ProjectDefinition.Current.BuildContext); } }

		public RunEventType RunEventType
		{
			get { return runEventType; }
			set
			{
				if (runEventType == value)
				{
					return;
				}
				runEventType = value;
				OnPropertyChanged(nameof(RunEventType));
			}
		}

		public IExpression EventSourceVariable
		{
			get { return eventSourceVariable; }
			set
			{
				if (Equals(eventSourceVariable, value))
				{
					return;
				}

				eventSourceVariable = value;
				// DefaultNodeText uses the event source variable, so it is notified too.
				OnPropertyChanged(nameof(DefaultNodeText));
				OnPropertyChanged(nameof(EventSourceVariable));
			}
		}

		public IViewDefinition ViewDefinition
		{
			get { return viewDefinition; }
			set
			{
				if (Equals(viewDefinition, value))
				{
					return;
				}

				viewDefinition = value;
				OnPropertyChanged(nameof(ViewDefinition));
			}
		}

		public IExpression UserVariable
		{
			get { return userVariable; }
			set
			{
				if (Equals(userVariable, value))
				{
					return;
				}
				userVariable = value;
				OnPropertyChanged(nameof(UserVariable));
			}
		}

		public IExpression EffectiveDate
		{
			get { return effectiveDate; }
			set
			{
				if (Equals(effectiveDate, value))
				{
					return;
				}
				effectiveDate = value;
				OnPropertyChanged(nameof(EffectiveDate));
			}
		}

		public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments
		{
			get { return inputVariableAssignments; }
			set
			{
				if (Equals(InputVariableAssignments, value))
				{
					return;
				}
				inputVariableAssignments = value;
				OnPropertyChanged(nameof(InputVariableAssignments));
			}
		}

		// Constructors

		public RunEventNode()
		{
		}

		/// <summary>
		/// Only this constructor creates connection points; the parameterless one leaves them
		/// uncreated.
		/// </summary>
		public RunEventNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
			CreateConnectionPoints();
		}

		// methods

		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}

			catch (Exception exception)
			{
				// The error is logged with the node, then rethrown unchanged.
				ExceptionLogger.LogException(exception, "processing node [{0}]", this);
				throw;
			}
		}

		protected override ITypeDefinition GetDataType()
		{
			// Returns null when no process property is set.
			return ProcessProperty?.ProcessDefinition.GetTypeDefinition();
		}
	}
}
