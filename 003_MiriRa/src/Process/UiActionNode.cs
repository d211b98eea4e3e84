using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.View;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	/// <summary>
	/// Represents a <see cref="ProcessNode"/> that performs a Ui Action.
	/// </summary>
	public sealed class UiActionNode : NestableNode
	{
		/// <summary>
		/// Option for which view context will be used.
		/// </summary>
		public const string CONTEXT_CURRENT = "Current";

		/// <summary>
		/// Option for which view context will be used.
		/// </summary>
		public const string CONTEXT_PARENT = "Parent";

		/// <summary>
		/// Gets the default size of this node.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
		                 Justification = "Needs to be an instance property with get only for the property binding framework.")]
		public override Size DefaultSize
		{
			// Uses the shared rectangular shape size so this node lines up with other rectangular
			// nodes.
			get { return NodeSizes.DefaultRectangularShapeSize; }
		}

		/// <summary>
		/// Gets the default text to display when this node type is constructed.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
						 Justification = "Needs to be an instance property with get only for the property binding framework.")]
		public override string DefaultNodeText
		{
			get
			{
				// The preview is built only once an instruction is chosen, since the element's
				// action description is looked up by instruction; until then the node shows the
				// plain friendly name.
				if (! Instruction.IsNullOrEmpty())
				{
					return GetNodeTextForPreviewDisplay();
				}
				else
				{
					return FriendlyName;
				}
			}
		}

		/// <summary>
		/// Gets the friendly name for the node.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
		                 Justification = "Needs to be an instance property with get only for the property binding framework.")]
		public override string FriendlyName
		{
			// Also serves as the fallback text on the diagram when no action description is found.
			get { return "Ui Action"; }
		}

		/// <summary>
		/// Value for TypeDefinition property.
		/// </summary>
		private ITypeDefinition m_TypeDefinition;

		/// <summary>
		/// Gets the type information about this instance.
		/// </summary>
		public ITypeDefinition TypeDefinition
		{
			// The type definition is looked up on first use and cached. A null result is not
			// cached, so a later call looks it up again.
			get { return m_TypeDefinition ?? (m_TypeDefinition = TypeDefinitionService.Current.FindByName("UiAction", DiagramContext.OperatingContext)); }
		}

		/// <summary>
		/// Value for Context property.
		/// </summary>
		private string m_Context;

		/// <summary>
		/// Gets or sets the Context property.
		/// </summary>
		public string Context
		{
			get { return m_Context; }

			set
			{
				// Equal values return early so that bindings get no redundant change
				// notifications. DefaultNodeText is raised as well because the preview text reads
				// this value.
				if (string.Equals(m_Context, value, StringComparison.Ordinal))
				{
					return;
				}

				m_Context = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("Context");
			}
		}

		/// <summary>
		/// Value for ParentContextViewDefinitionId property.
		/// </summary>
		private Identifier m_ParentContextViewDefinitionId;

		/// <summary>
		/// Gets or sets the ParentContextViewDefinitionId property.
		/// </summary>
		public Identifier ParentContextViewDefinitionId
		{
			get { return m_ParentContextViewDefinitionId; }

			set
			{
				if (m_ParentContextViewDefinitionId == value)
				{
					return;
				}

				m_ParentContextViewDefinitionId = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("ParentContextViewDefinitionId");
			}
		}

		/// <summary>
		/// Value for SelectedStaticViewElementId property.
		/// </summary>
		private Identifier m_SelectedStaticViewElementId;

		/// <summary>
		/// Gets or sets the SelectedStaticViewElementId property.
		/// </summary>
		public Identifier SelectedStaticViewElementId
		{
			get { return m_SelectedStaticViewElementId; }

			set
			{
				if (m_SelectedStaticViewElementId == value)
				{
					return;
				}

				m_SelectedStaticViewElementId = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("SelectedStaticViewElementId");
			}
		}

		/// <summary>
		/// Value for SelectedStaticViewElementDiagramNodeId property.
		/// </summary>
		private Identifier m_SelectedStaticViewElementDiagramNodeId;

		/// <summary>
		/// Gets or sets the SelectedStaticViewElementDiagramNodeId property.
		/// </summary>
		public Identifier SelectedStaticViewElementDiagramNodeId
		{
			get { return m_SelectedStaticViewElementDiagramNodeId; }

			set
			{
				if (m_SelectedStaticViewElementDiagramNodeId == value)
				{
					return;
				}

				m_SelectedStaticViewElementDiagramNodeId = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("SelectedStaticViewElementDiagramNodeId");
			}
		}

		/// <summary>
		/// Value for IsDynamicViewElement property.
		/// </summary>
		private bool m_IsDynamicViewElement;

		/// <summary>
		/// Gets or sets the IsDynamicViewElement property.
		/// </summary>
		public bool IsDynamicViewElement
		{
			get { return m_IsDynamicViewElement; }

			set
			{
				if (m_IsDynamicViewElement == value)
				{
					return;
				}

				m_IsDynamicViewElement = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("IsDynamicViewElement");
			}
		}

		/// <summary>
		/// Value for SelectedDynamicViewElementId property.
		/// </summary>
		private Identifier m_SelectedDynamicViewElementId;

		/// <summary>
		/// Gets or sets the SelectedDynamicViewElementId property.
		/// </summary>
		public Identifier SelectedDynamicViewElementId
		{
			get
			{
				return m_SelectedDynamicViewElementId;
			}

			set
			{
				if(m_SelectedDynamicViewElementId == value)
				{
					return;
				}

				m_SelectedDynamicViewElementId = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("SelectedDynamicViewElementId");
			}
		}

		/// <summary>
		/// Value for SelectedDynamicElementId property.
		/// </summary>
		private Identifier m_SelectedDynamicElementId;

		/// <summary>
		/// Gets or sets the SelectedDynamicElementId property.
		/// </summary>
		public Identifier SelectedDynamicElementId
		{
			get
			{
				return m_SelectedDynamicElementId;
			}

			set
			{
				if(m_SelectedDynamicElementId == value)
				{
					return;
				}

				m_SelectedDynamicElementId = value;
				// Only this property's own change is raised, since the preview text does not read
				// this value.
				OnPropertyChanged("SelectedDynamicElementId");
			}
		}

		/// <summary>
		/// Value for SelectedDynamicViewElementName property.
		/// </summary>
		private string m_SelectedDynamicViewElementName;

		/// <summary>
		/// Gets or sets the SelectedDynamicViewElementName property.
		/// </summary>
		public string SelectedDynamicViewElementName
		{
			get
			{
				return m_SelectedDynamicViewElementName;
			}

			set
			{
				if(string.Equals(m_SelectedDynamicViewElementName, value, StringComparison.Ordinal))
				{
					return;
				}

				m_SelectedDynamicViewElementName = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("SelectedDynamicViewElementName");
			}
		}

		/// <summary>
		/// Value for SelectedViewElementIdSuffixExpression property.
		/// </summary>
		private IExpression m_SelectedViewElementIdSuffixExpression;

		/// <summary>
		/// Gets or sets the SelectedViewElementIdSuffixExpression property.
		/// </summary>
		public IExpression SelectedViewElementIdSuffixExpression
		{
			get { return m_SelectedViewElementIdSuffixExpression; }

			set
			{
				// Uses object.Equals, so an equal expression is treated as no change and no
				// notification is raised.
				if (Equals(m_SelectedViewElementIdSuffixExpression, value))
				{
					return;
				}

				m_SelectedViewElementIdSuffixExpression = value;
				// The preview text does not read this expression, so DefaultNodeText is not
				// raised.
				OnPropertyChanged("SelectedViewElementIdSuffixExpression");
			}
		}

		/// <summary>
		/// Value for Instruction property.
		/// </summary>
		private string m_Instruction;

		/// <summary>
		/// Gets or sets the Instruction property.
		/// </summary>
		public string Instruction
		{
			get { return m_Instruction; }

			set
			{
				if (string.Equals(m_Instruction, value, StringComparison.Ordinal))
				{
					return;
				}

				m_Instruction = value;
				OnPropertyChanged("DefaultNodeText");
				OnPropertyChanged("Instruction");
			}
		}

		/// <summary>
		/// Value for PrePostProcessorTag property.
		/// </summary>
		private string m_PrePostProcessorTag;

		/// <summary>
		/// Gets or sets the PrePostProcessorTag property.
		/// </summary>
		public string PrePostProcessorTag
		{
			get { return m_PrePostProcessorTag; }

			set
			{
				if (string.Equals(m_PrePostProcessorTag, value, StringComparison.Ordinal))
				{
					return;
				}

				m_PrePostProcessorTag = value;
				OnPropertyChanged("PrePostProcessorTag");
			}
		}

		/// <summary>
		/// Value for ViewElementExpression property.
		/// </summary>
		private IExpression m_ViewElementExpression;

		/// <summary>
		/// Gets or sets the ViewElementExpression property.
		/// </summary>
		public IExpression ViewElementExpression
		{
			get { return m_ViewElementExpression; }

			set
			{
				if (Equals(m_ViewElementExpression, value))
				{
					return;
				}

				m_ViewElementExpression = value;
				OnPropertyChanged("ViewElementExpression");
			}
		}

		/// <summary>
		/// Value for ViewElementsExpression property.
		/// </summary>
		private IExpression m_ViewElementsExpression;

		/// <summary>
		/// Gets or sets the ViewElementsExpression property.
		/// </summary>
		public IExpression ViewElementsExpression
		{
			get { return m_ViewElementsExpression; }

			set
			{
				if (Equals(m_ViewElementsExpression, value))
				{
					return;
				}

				m_ViewElementsExpression = value;
				OnPropertyChanged("ViewElementsExpression");
			}
		}

		/// <summary>
		/// Value for ValueExpression property.
		/// </summary>
		private IExpression m_ValueExpression;

		/// <summary>
		/// Gets or sets the ValueExpression property.
		/// </summary>
		public IExpression ValueExpression
		{
			get { return m_ValueExpression; }

			set
			{
				if (Equals(m_ValueExpression, value))
				{
					return;
				}

				m_ValueExpression = value;
				OnPropertyChanged("ValueExpression");
			}
		}

		/// <summary>
		/// Value for FileExpression property.
		/// </summary>
		private IExpression m_FileExpression;

		/// <summary>
		/// Gets or sets the FileExpression property.
		/// </summary>
		public IExpression FileExpression
		{
			get { return m_FileExpression; }

			set
			{
				if (Equals(m_FileExpression, value))
				{
					return;
				}

				m_FileExpression = value;
				OnPropertyChanged("FileExpression");
			}
		}

		/// <summary>
		/// Value for FilesExpression property.
		/// </summary>
		private IExpression m_FilesExpression;

		/// <summary>
		/// Gets or sets the FilesExpression property.
		/// </summary>
		public IExpression FilesExpression
		{
			get { return m_FilesExpression; }

			set
			{
				if (Equals(m_FilesExpression, value))
				{
					return;
				}

				m_FilesExpression = value;
				OnPropertyChanged("FilesExpression");
			}
		}

		/// <summary>
		/// Value for BehaviorParameters property.
		/// </summary>
		private IList<ParameterAssignmentItem> m_BehaviorParameters;

		/// <summary>
		/// Gets or sets the BehaviorParameters property.
		/// </summary>
		public IList<ParameterAssignmentItem> BehaviorParameters
		{
			get { return m_BehaviorParameters; }

			set
			{
				// The comparison is between list instances, so changing the contents of the
				// current list raises no notification; only assigning a different list does.
				if (Equals(m_BehaviorParameters, value))
				{
					return;
				}

				m_BehaviorParameters = value;
				OnPropertyChanged("BehaviorParameters");
			}
		}

		/// <summary>
		/// Value for BehaviorViewElementContainer property.
		/// </summary>
		private IViewElementContainerDefinition m_BehaviorViewElementContainer;

		/// <summary>
		/// Gets or sets the BehaviorViewElementContainer property.
		/// </summary>
		public IViewElementContainerDefinition BehaviorViewElementContainer
		{
			get { return m_BehaviorViewElementContainer; }

			set
			{
				if (Equals(m_BehaviorViewElementContainer, value))
				{
					return;
				}

				m_BehaviorViewElementContainer = value;
				OnPropertyChanged("BehaviorViewElementContainer");
			}
		}

		/// <summary>
		/// Value for BehaviorProcessProperty property.
		/// </summary>
		private ProcessEntityDefinitionProperty m_BehaviorProcessProperty;

		/// <summary>
		/// Gets or sets the BehaviorProcessProperty property.
		/// </summary>
		public ProcessEntityDefinitionProperty BehaviorProcessProperty
		{
			get { return m_BehaviorProcessProperty; }

			set
			{
				if (Equals(m_BehaviorProcessProperty, value))
				{
					return;
				}

				m_BehaviorProcessProperty = value;
				OnPropertyChanged("BehaviorProcessProperty");
			}
		}

		/// <summary>
		/// Value for BehaviorProcessEvent property.
		/// </summary>
		private string m_BehaviorProcessEvent;

		/// <summary>
		/// Gets or sets the BehaviorProcessEvent property.
		/// </summary>
		public string BehaviorProcessEvent
		{
			get { return m_BehaviorProcessEvent; }

			set
			{
				if (string.Equals(m_BehaviorProcessEvent, value, StringComparison.Ordinal))
				{
					return;
				}

				m_BehaviorProcessEvent = value;
				OnPropertyChanged("BehaviorProcessEvent");
			}
		}

		/// <summary>
		/// Value for DynamicUiParametersExpression property.
		/// </summary>
		private IExpression m_DynamicUiParametersExpression;

		/// <summary>
		/// Gets or sets the DynamicUiParametersExpression property.
		/// </summary>
		public IExpression DynamicUiParametersExpression
		{
			get { return m_DynamicUiParametersExpression; }

			set
			{
				if (Equals(m_DynamicUiParametersExpression, value))
				{
					return;
				}

				m_DynamicUiParametersExpression = value;
				OnPropertyChanged("DynamicUiParametersExpression");
			}
		}

		/// <summary>
		/// Value for DynamicUiParametersBuilderCollection property.
		/// </summary>
		private List<UiActionNodeElementExpression> m_DynamicUiParametersBuilderCollection;

		/// <summary>
		/// Gets or sets the DynamicUiParametersBuilderCollection property.
		/// </summary>
		public List<UiActionNodeElementExpression> DynamicUiParametersBuilderCollection
		{
			get { return m_DynamicUiParametersBuilderCollection; }

			set
			{
				if (Equals(m_DynamicUiParametersBuilderCollection, value))
				{
					return;
				}

				m_DynamicUiParametersBuilderCollection = value;
				OnPropertyChanged("DynamicUiParametersBuilderCollection");
			}
		}

		/// <summary>
		/// Value for ElementNameListIds property.
		/// </summary>
		private List<Identifier> m_ElementNameListIds;

		/// <summary>
		/// Gets or sets the ElementNameListIds property.
		/// </summary>
		public List<Identifier> ElementNameListIds
		{
			get { return m_ElementNameListIds; }

			set
			{
				if (Equals(m_ElementNameListIds, value))
				{
					return;
				}

				m_ElementNameListIds = value;
				OnPropertyChanged("ElementNameListIds");
			}
		}

		/// <summary>
		/// Value for StaticUiParameters property.
		/// </summary>
		private Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression> m_StaticUiParameters;

		/// <summary>
		/// Gets or sets the StaticUiParameters property.
		/// </summary>
		public Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression> StaticUiParameters
		{
			get { return m_StaticUiParameters; }

			set
			{
				if (Equals(m_StaticUiParameters, value))
				{
					return;
				}

				m_StaticUiParameters = value;
				OnPropertyChanged("StaticUiParameters");
			}
		}

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		public UiActionNode(IProcessDiagramContext diagramContext)
			: base(diagramContext)
		{
			// Only the constructor with a diagram context creates connection points; the
			// parameterless constructor leaves that to whoever builds the node from stored data.
			CreateConnectionPoints();
		}

		/// <summary>
		/// Create a new instance of this class.
		/// </summary>
		public UiActionNode()
		{
		}

		/// <summary>
		/// Accepts the specified process node visitor.
		/// </summary>
		/// <param name="processNodeVisitor">The process node visitor.</param>
		public override void Accept(IProcessNodeVisitor processNodeVisitor)
		{
			try
			{
				processNodeVisitor.Visit(this);
			}
			catch (Exception exception)
			{
				// The node is logged for context, and the original exception is then rethrown with
				// its stack trace intact.
				ExceptionLogger.LogException(exception, "processing node [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Finds the node for a particular ID.
		/// </summary>
		/// <param name="elementId">The ID of the element to be found.</param>
		/// <param name="viewId">The View ID to find the element in.</param>
		/// <returns>The node.  If not found, will return null.</returns>
		private ViewDiagramNode GetViewDLNodeByElementId(Identifier elementId, Identifier viewId)
		{
			// With no element id there is nothing to match, so this returns null before any view
			// is looked up.
			if (elementId == null)
			{
				return null;
			}

			// An explicit view id takes precedence. Otherwise the element is searched in the
			// container that owns the current process definition.
			if (viewId != null)
			{
				var viewDefinition = ViewDefinitionService.Current.FindById(viewId);
				// An unknown view id gives null rather than falling back to the owning container.
				if (viewDefinition == null)
				{
					return null;
				}

				// Returns the first diagram node whose id matches, or null if none does.
				return viewDefinition.RetrieveAllDiagramNodes().FirstOrDefault(node => node.Id == elementId);
			}
			// If the process owner is not a view element container, there are no diagram nodes to
			// search and this returns null.
			var viewElementContainerDefinition = DiagramContext.ProcessDefinition.Owner as IViewElementContainerDefinition;

			if (viewElementContainerDefinition == null)
			{
				return null;
			}

			return viewElementContainerDefinition.RetrieveAllDiagramNodes().FirstOrDefault(node => node.Id == elementId);
		}

		/// <summary>
		/// Gets a preview display string for this piece of GPL.
		/// </summary>
		/// <returns>The string representation of this piece of GPL.</returns>
		private string GetNodeTextForPreviewDisplay()
		{
			var ulElementName = string.Empty;
			var ulDiagramNodeName = string.Empty;
			var Note = string.Empty;

			if (IsDynamicViewElement)
			{
				// name of element instance
				ulDiagramNodeName = (SelectedDynamicViewElementName ?? string.Empty).Trim('\"');

				var viewElement = ViewElementDefinitionService.Current.FindById(SelectedDynamicViewElementId);
				if (viewElement != null)
				{
					// Actions are matched by instruction, and the first match wins if several
					// share one. If none matches, the description stays empty and the friendly
					// name is used instead.
					var viewElementUiAction = viewElement.UiActions.FirstOrDefault(p => p.Instruction == Instruction);
					if (viewElementUiAction != null)
					{
						ulElementName = viewElementUiAction.Description;
					}
				}
			}
			else
			{
				// The diagram node and the element definition are resolved separately, so one can
				// supply text even when the other cannot be found.
				if (SelectedStaticViewElementDiagramNodeId != null)
				{
					var viewElementNode = GetViewDLNodeByElementId(SelectedStaticViewElementDiagramNodeId, ParentContextViewDefinitionId);

					// A node that cannot be found gives an empty name rather than null, which
					// keeps the empty-string checks below valid.
					ulDiagramNodeName = viewElementNode != null ? viewElementNode.Name : string.Empty;
				}

				if (SelectedStaticViewElementId != null)
				{
					var viewElement = ViewElementDefinitionService.Current.FindById(SelectedStaticViewElementId);
					if (viewElement != null)
					{
						// Same first-match rule as the dynamic branch.
						var viewElementUiAction = viewElement.UiActions.FirstOrDefault(p => p.Instruction == Instruction);

						if (viewElementUiAction != null)
						{
							ulElementName = viewElementUiAction.Description;
						}
					}
				}
			}

			// Ordinal string comparison against the constant, so only the exact value "Parent"
			// adds the note; any other context, including null, adds nothing.
			if (Context == CONTEXT_PARENT)
			{
				Note = " - in Parent";
			}
			// With no matching action description, the friendly name "Ui Action" is the fallback,
			// so the text is never empty; for example "Ui Action (txtName)".
			if (ulElementName == string.Empty)
			{
				ulElementName = FriendlyName;
			}
			// The element's name is added in brackets only when one was found; an unresolved
			// element leaves just the action text.
			if (ulDiagramNodeName != string.Empty)
			{
				ulElementName = ulElementName + " (" + ulDiagramNodeName + ")";
			}

			// Invariant culture keeps the diagram text the same on every machine. For example,
			// description "Set Value", element node "txtName" and the parent context give "Set
			// Value (txtName) - in Parent".
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", ulElementName, Note);
		}
	}
}
