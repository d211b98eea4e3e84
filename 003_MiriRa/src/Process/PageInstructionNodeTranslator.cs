/*
 * Turns a page-instruction process node into a chain of instruction nodes. Translate resolves the
 * node's action type, creates a dynamic variable and a create instruction for it, and dispatches
 * on the type name to one per-kind method. That method fills the create instruction's properties
 * and may append list-add instructions anchored on it. GetDiagramNodeCollection maps target
 * element ids to diagram nodes of the owning view or of a parent view. AddUiParameters builds a
 * UiParameters sub-object for the value and navigate kinds. The notification kind may put an
 * icon-creation instruction in front, so the node returned can differ from the create instruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.View;

namespace MiriRa.Process
{
	/// <summary>
	/// Translator for <see cref="PageInstructionNode"/>.
	/// </summary>
	public class PageInstructionNodeTranslator : ProcessNodeTranslatorBase
	{
		#region Constructors
		/// <summary>
		///   Constructs an instance with the given instruction node factory.
		/// </summary>
		/// <param name="instructionNodeFactory">
		///  The factory  that creates the <see cref="IInstructionNode"/>.
		/// </param>
		public PageInstructionNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
				: base(instructionNodeFactory)
		{
		}
		#endregion

		#region Overriden implementation
		/// <summary>
		/// Translates the given <see cref="IProcessNode"/> into an <see cref="IInstructionNode"/>.
		/// </summary>
		/// <param name="sourceNode">The process step node to be translated.</param>
		/// <param name="context">The translation context containing diagram/process/variableconext.</param>
		/// <param name="processNodePath"> The process node path.</param>
		/// <returns>
		/// <see cref="IInstructionNode"/>.
		/// </returns>
		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			// Any failure below is logged with the node and its process, then rethrown as an
			// IlTranslationException that keeps the original as its inner exception and carries
			// the node's description.
			try
			{

				// An invalid cast when the node is not a PageInstructionNode is also caught and
				// wrapped by the handler below.
				var translationHelper = new ProcessNodeTranslationHelper<PageInstructionNode>((PageInstructionNode)sourceNode, context, processNodePath);

				// The type definition is passed through FindReplacementType for the operating
				// context. Only the resulting type's Name decides which branch below runs.
				var actionType = translationHelper.SourceNode.TypeDefinition.FindReplacementType(context.OperatingContext);
				// The dynamic variable holds the created instance. Its VariableId is the prefix
				// for the sub-variables looked up later, such as "<id>.ElementNameList" and
				// "<id>.UiParameters".
				var dynamicVariable = translationHelper.CreateDynamicVariable("PageInstruction", actionType);

				var createNewInstructionNode = translationHelper.CreateInstruction<ICreateInstructionNode>();
				createNewInstructionNode.TypeDefinition = dynamicVariable.DataType;
				createNewInstructionNode.VariableDefinition = dynamicVariable;

				// This value is what Translate returns. Only the notification branch replaces it,
				// with an icon-creation node that runs before the create instruction.
				var newCreatedInstructionNode = createNewInstructionNode;

				// Names are compared one by one. If none matches, the create instruction gets no
				// properties here, but it is still returned and may still get the list append
				// below.
				if (actionType.Name == ViewElementDefinitionService.Current.ContentInstruction.Name)
				{
					ContentInstructionTranslation(translationHelper, createNewInstructionNode);
				}
				else if (actionType.Name == ViewElementDefinitionService.Current.DisplayInstruction.Name)
				{
					DisplayInstructionTranslation(translationHelper, createNewInstructionNode);
				}
				else if (actionType.Name == ViewElementDefinitionService.Current.NavigateInstruction.Name)
				{
					NavigateInstructionTranslation(translationHelper, createNewInstructionNode);
				}
				else if (actionType.Name == ViewElementDefinitionService.Current.ValueInstruction.Name)
				{
					ValueInstructionTranslation(translationHelper, createNewInstructionNode);
				}
				else if (actionType.Name == ViewElementDefinitionService.Current.NotificationInstruction.Name)
				{
					NotificationInstructionTransation(translationHelper, createNewInstructionNode, out newCreatedInstructionNode);
				}
				else if (actionType.Name == ViewElementDefinitionService.Current.DownloadInstruction.Name)
				{
					DownloadInstructionTranslation(translationHelper, createNewInstructionNode);
				}

				var typeDefinition = ViewElementDefinitionService.Current.PageInstruction;

				// Only the first input/output variable that is a list with the PageInstruction
				// inner type is used. If there is none, the new instance is not added to any list.
				var variable = context.VariableContext
					.RetrieveInputOutputVariables()
					.FirstOrDefault(candidate => candidate.DataType.IsList() && candidate.DataType.InnerTypeDefinition.Id == typeDefinition.Id);

				if (variable != null)
				{
					// The add is anchored on the create instruction, not on
					// newCreatedInstructionNode. In the notification case with an icon, the icon
					// node stays at the head of the chain.
					var modifyVariableNode = translationHelper.AppendNewInstruction<IListManagementInstructionNode>(createNewInstructionNode);
					modifyVariableNode.ListActionType = ListActionType.Add;
					modifyVariableNode.ListModifierItem = translationHelper.CreateExpressionForVariable(dynamicVariable);
					modifyVariableNode.DestinationListVariable = translationHelper.CreateExpressionForVariable(variable);
				}

				return newCreatedInstructionNode;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
				throw new IlTranslationException("Error translating Page Instruction shape", ex) { TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description) };
			}
		}

		/// <summary>
		/// Maps the content kind's node fields to properties, with Id coming from the target
		/// element id suffix expression. ContainerName is added only when ContainerElementId
		/// matches a diagram node.
		/// </summary>
		private void ContentInstructionTranslation(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction)
		{
			var sourceNode = translationHelper.SourceNode;

			var propertyAssignments = new List<VariableAssignmentItem>()
					{
							translationHelper.CreatePropertyAssignment("Action", sourceNode.Action),
							translationHelper.CreatePropertyAssignment("Instruction", sourceNode.Instruction),
							translationHelper.CreatePropertyAssignment("Context", sourceNode.Context),
							translationHelper.CreatePropertyAssignment("ViewElements", sourceNode.ViewElementsExpression),
							translationHelper.CreatePropertyAssignment("Id", sourceNode.TargetElementIdSuffixExpression)
					};

			// The search covers the view chosen by GetDiagramNodeCollection, so with the "Parent"
			// context the container id is matched against the parent view's nodes.
			ViewDiagramNode containerViewDiagramNode = GetDiagramNodeCollection(translationHelper, sourceNode)
				.FirstOrDefault(node => node.Id == sourceNode.ContainerElementId);

			if (containerViewDiagramNode != null)
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("ContainerName", containerViewDiagramNode.Name));
			}

			// Where drops null entries, so any assignment the helper returns as null is left out
			// of Properties.
			createNodeInstruction.Properties = propertyAssignments.Where(item => item != null);
		}

		/// <summary>
		/// Uses the same action, instruction and context properties as the other kinds, with Files
		/// taken from FilesExpression.
		/// </summary>
		private void DownloadInstructionTranslation(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction)
		{
			var sourceNode = translationHelper.SourceNode;

			var propertyAssignments = new List<VariableAssignmentItem>()
					{
							translationHelper.CreatePropertyAssignment("Action", sourceNode.Action),
							translationHelper.CreatePropertyAssignment("Instruction", sourceNode.Instruction),
							translationHelper.CreatePropertyAssignment("Context", sourceNode.Context),
							translationHelper.CreatePropertyAssignment("Files", sourceNode.FilesExpression)
					};

			createNodeInstruction.Properties = propertyAssignments.Where(item => item != null);
		}

		/// <summary>
		/// Builds the display instance, then creates its ElementNameList sub-object and adds one
		/// element name per matched target id.
		/// </summary>
		private void DisplayInstructionTranslation(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction)
		{
			var sourceNode = translationHelper.SourceNode;

			var propertyAssignments = new List<VariableAssignmentItem>()
					{
							translationHelper.CreatePropertyAssignment("Action", sourceNode.Action),
							translationHelper.CreatePropertyAssignment("Context", sourceNode.Context)
					};
			// For the "Opacity" action, Instruction carries the Opacity value converted to a
			// string instead of the node's Instruction text.
			if (sourceNode.Action == "Opacity")
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Instruction", Convert.ToString(sourceNode.Opacity)));
			}
			else
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Instruction", sourceNode.Instruction));
			}

			createNodeInstruction.Properties = propertyAssignments;

			// A second create instruction is appended after the first to initialise the
			// ElementNameList sub-variable, found by the "<variableId>.ElementNameList" path.
			var listInstructionManagement = translationHelper.AppendNewInstruction<ICreateInstructionNode>(createNodeInstruction);

			var previousVariableName = createNodeInstruction.VariableDefinition.VariableId;
			var customerNameVariable = translationHelper.FindVariable($"{previousVariableName}.ElementNameList");
			listInstructionManagement.TypeDefinition = customerNameVariable.DataType;
			listInstructionManagement.VariableDefinition = customerNameVariable;

			// Each target id runs its own diagram-node search. Ids with no match are skipped, and
			// repeated ids add the same name more than once.
			foreach (var targetId in sourceNode.TargetElementIds)
			{
				var containerViewDiagramNode = GetDiagramNodeCollection(translationHelper, sourceNode).FirstOrDefault(node => node.Id == targetId);
				if (containerViewDiagramNode != null)
				{
					var modifyVariableNode = translationHelper.AppendNewInstruction<IListManagementInstructionNode>(listInstructionManagement);
					modifyVariableNode.ListActionType = ListActionType.Add;
					modifyVariableNode.ListModifierItem = translationHelper.CreateStringLiteralExpression(containerViewDiagramNode.BehaviorAccessElementName);
					modifyVariableNode.DestinationListVariable = translationHelper.CreateExpressionForVariable(customerNameVariable);
				}
			}
		}

		/// <summary>
		/// Builds the value kind. The Value and ElementName properties are chosen by the Action and
		/// Instruction combination, and UI parameters are added through AddUiParameters.
		/// </summary>
		private void ValueInstructionTranslation(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction)
		{
			var sourceNode = translationHelper.SourceNode;

			var propertyAssignments = new List<VariableAssignmentItem>()
			{
				translationHelper.CreatePropertyAssignment("Action", sourceNode.Action),
				translationHelper.CreatePropertyAssignment("Instruction", sourceNode.Instruction),
				translationHelper.CreatePropertyAssignment("Context", sourceNode.Context),
				translationHelper.CreatePropertyAssignment("Id", sourceNode.TargetElementIdSuffixExpression)
			};


			// Runs before Value is added, so a UiParameters property comes earlier in the list. It
			// may also append the UiParameters creation instructions after the create instruction.
			AddUiParameters(propertyAssignments, createNodeInstruction, sourceNode, translationHelper);

			// For "EventParameters" or "EventPath", Value carries the event name rather than the
			// value expression.
			if (sourceNode.Instruction == "EventParameters" || sourceNode.Instruction == "EventPath")
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Value", sourceNode.EventName));
			}
			else if (sourceNode.Action == "UpdateElement" && sourceNode.Instruction == "Setting")
			{
				// "UpdateElement" with "Setting" always gets the fixed literal "Currency" here,
				// and the fixed element name "DivPage" further down.
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Value", "Currency"));
			}
			else if (sourceNode.Instruction == "PollingStep")
			{
				// For "PollingStep", the value expression goes through Convert.ToString and is
				// assigned as a string, not as the expression.
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Value", Convert.ToString(sourceNode.ValueExpression)));
			}
			else
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Value", sourceNode.ValueExpression));
			}

			if (sourceNode.Action == "UpdateElement" && sourceNode.Instruction == "Setting")
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("ElementName", "DivPage"));
			}
			else
			{
				// ElementName comes from the target node's BehaviorAccessElementName. If
				// TargetElementId matches no node, no ElementName is set.
				ViewDiagramNode containerViewDiagramNode = GetDiagramNodeCollection(translationHelper, sourceNode)
					.FirstOrDefault(node => node.Id == sourceNode.TargetElementId);

				if (containerViewDiagramNode != null)
				{
					propertyAssignments.Add(translationHelper.CreatePropertyAssignment("ElementName", containerViewDiagramNode.BehaviorAccessElementName));
				}
			}

			createNodeInstruction.Properties = propertyAssignments.Where(item => item != null);
		}

		/// <summary>
		/// Builds the navigate kind. A "ShowView" to a modal view becomes "ShowModal", and for
		/// "ShowView" the Instruction is the target view's URL.
		/// </summary>
		private void NavigateInstructionTranslation(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction)
		{
			var sourceNode = translationHelper.SourceNode;

			IViewDefinition targetView = null;

			// If ViewDefinitionId is null, targetView stays null. A "ShowView" then keeps its
			// action name and gets no Instruction property.
			if (sourceNode.ViewDefinitionId != null)
			{
				targetView = ViewDefinitionService.Current.FindById(sourceNode.ViewDefinitionId);
			}

			string action = sourceNode.Action;
			if (sourceNode.Action == "ShowView" && targetView != null && targetView.ViewDefinitionProperties.IsModal)
			{
				action = "ShowModal";
			}

			var propertyAssignments = new List<VariableAssignmentItem>()
			{
				translationHelper.CreatePropertyAssignment("Action", action),
				translationHelper.CreatePropertyAssignment("Language", sourceNode.LocaleExpression),
				translationHelper.CreatePropertyAssignment("Theme", sourceNode.ThemeExpression),
				translationHelper.CreatePropertyAssignment("Context", sourceNode.Context)
			};

			AddUiParameters(propertyAssignments, createNodeInstruction, sourceNode, translationHelper);

			// This tests the node's original Action, so a modal view (renamed to "ShowModal")
			// still takes this branch and gets the view URL.
			if (sourceNode.Action == "ShowView")
			{
				if (targetView != null)
				{
					propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Instruction", targetView.ViewUrl));
				}
			}
			else
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Instruction", sourceNode.Instruction));
			}


			createNodeInstruction.Properties = propertyAssignments.Where(item => item != null);
		}

		/// <summary>
		/// When an icon id is set, an Icon instance with a Symbol property is created first and the
		/// create instruction is chained after it. The out parameter then returns the icon node as
		/// the chain head.
		/// </summary>
		private static void NotificationInstructionTransation(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction, out ICreateInstructionNode newCreatedInstructionNode)
		{
			IVariableDefinition iconVariable = null;

			if (!translationHelper.SourceNode.NotificationIconId.IsNullOrEmpty())
			{
				// The icon's type is found in two steps: the "Icon" view element definition, then
				// the type definition with that definition's Id.
				var viewElementDefinition = ViewElementDefinitionService.Current.FindByName("Icon");
				var iconTypeDefinition = TypeDefinitionService.Current.FindById(viewElementDefinition.Id);
				iconVariable = translationHelper.CreateDynamicVariable("Icon", iconTypeDefinition);

				var createToasterIconInstance = translationHelper.CreateInstruction<ICreateInstructionNode>();
				createToasterIconInstance.TypeDefinition = iconVariable.DataType;
				createToasterIconInstance.VariableDefinition = iconVariable;

				createToasterIconInstance.Properties = new List<VariableAssignmentItem>()
				{
					translationHelper.CreatePropertyAssignment("Symbol", translationHelper.SourceNode.NotificationIconId)
				};

				newCreatedInstructionNode = createToasterIconInstance;
				newCreatedInstructionNode.AppendNextInstruction(createNodeInstruction);
			}
			else
			{
				newCreatedInstructionNode = createNodeInstruction;
			}

			var sourceNode = translationHelper.SourceNode;

			var propertyAssignments = new List<VariableAssignmentItem>
			{
					translationHelper.CreatePropertyAssignment("Action", sourceNode.Action),
					translationHelper.CreatePropertyAssignment("Instruction", sourceNode.Instruction),
					translationHelper.CreatePropertyAssignment("Context", sourceNode.Context),
					translationHelper.CreatePropertyAssignment("Duration", sourceNode.NotificationDuration)
			};

			// Title and Message are added only when non-null, while Duration is always assigned.
			if (sourceNode.NotificationTitle != null)
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Title", sourceNode.NotificationTitle));
			}

			if (sourceNode.NotificationMessage != null)
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Message", sourceNode.NotificationMessage));
			}

			if (iconVariable != null)
			{
				// The icon is passed by parsing its variable id as an expression against the
				// diagram's variable definitions and operating context.
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("Icon", ExpressionParser.Current.Parse(iconVariable.VariableId, translationHelper.SourceNode.DiagramContext.VariableDefinitions, translationHelper.SourceNode.DiagramContext.OperatingContext)));
			}

			createNodeInstruction.Properties = propertyAssignments;
		}
		#endregion

		#region Helper methods
		/// <summary>
		/// By default uses the process owner, cast to IViewElementContainerDefinition. With the
		/// "Parent" context and a parent view id set, that view's diagram nodes are returned
		/// instead.
		/// </summary>
		private IEnumerable<ViewDiagramNode> GetDiagramNodeCollection(ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, PageInstructionNode sourceNode)
		{
			var viewElementContainerDefinition = (IViewElementContainerDefinition)translationHelper.ProcessOwner;

			if (sourceNode.Context == "Parent" && sourceNode.ParentContextViewDefinitionId != null)
			{
				viewElementContainerDefinition = ViewDefinitionService.Current.FindById(sourceNode.ParentContextViewDefinitionId);
			}

			return viewElementContainerDefinition.RetrieveAllDiagramNodes();
		}

		/// <summary>
		/// Adds the UiParameters expression when present. When there are parameter entries or an
		/// additional name/value pair, it creates the "&lt;id&gt;.UiParameters" sub-object and adds
		/// one named entry for each matched target and for the pair.
		/// </summary>
		private void AddUiParameters(List<VariableAssignmentItem> propertyAssignments, ICreateInstructionNode createNodeInstruction, PageInstructionNode sourceNode, ProcessNodeTranslationHelper<PageInstructionNode> translationHelper)
		{
			if (sourceNode.UiParametersExpression != null)
			{
				propertyAssignments.Add(translationHelper.CreatePropertyAssignment("UiParameters", sourceNode.UiParametersExpression));
			}

			if (sourceNode.UiParametersCollection.IsNotEmpty() || HasAdditionalParameters(sourceNode))
			{
				var uiParametersVariable = translationHelper.FindVariable($"{createNodeInstruction.VariableDefinition.VariableId}.UiParameters");

				// All UiParameters instructions are anchored on the create instruction, like the
				// other list appends in this class.
				var uiParametersInstruction = translationHelper.AppendNewInstruction<ICreateInstructionNode>(createNodeInstruction);
				uiParametersInstruction.VariableDefinition = uiParametersVariable;
				uiParametersInstruction.TypeDefinition = uiParametersVariable.DataType;

				if (sourceNode.UiParametersCollection.IsNotEmpty())
				{
					foreach (var uiParameter in sourceNode.UiParametersCollection)
					{
						// A parameter whose target id matches no diagram node is skipped without
						// error.
						var targetNode = GetDiagramNodeCollection(translationHelper, sourceNode).FirstOrDefault(node => node.Id == uiParameter.TargetElementId);
						if (targetNode != null)
						{
							CreateModifyVariableList(targetNode.BehaviorAccessElementName, uiParameter.ValueExpression, translationHelper, createNodeInstruction, uiParametersVariable);
						}
					}
				}

				if (HasAdditionalParameters(sourceNode))
				{
					// The additional value is always passed as a string literal, and the property
					// name is used as the entry name.
					CreateModifyVariableList(sourceNode.AdditionalPropertyName, translationHelper.CreateStringLiteralExpression(sourceNode.AdditionalPropertyValue), translationHelper, createNodeInstruction, uiParametersVariable);
				}
			}
		}

		/// <summary>
		/// Each add fills UiParameter with a named expression instead of ListModifierItem, so the
		/// entry keeps both its name and its value.
		/// </summary>
		private void CreateModifyVariableList(string name, IExpression expression, ProcessNodeTranslationHelper<PageInstructionNode> translationHelper, ICreateInstructionNode createNodeInstruction, IVariableDefinition uiParametersVariable)
		{
			var modifyVariableNode = translationHelper.AppendNewInstruction<IListManagementInstructionNode>(createNodeInstruction);
			modifyVariableNode.ListActionType = ListActionType.Add;
			modifyVariableNode.DestinationListVariable = translationHelper.CreateExpressionForVariable(uiParametersVariable);
			modifyVariableNode.UiParameter = new NamedExpression() { Expression = expression, Name = name };
		}

		/// <summary>
		/// Both the name and the value must be non-empty. A name without a value adds nothing.
		/// </summary>
		private bool HasAdditionalParameters(PageInstructionNode sourceNode)
		{
			return sourceNode.AdditionalPropertyName.IsNotEmpty() && sourceNode.AdditionalPropertyValue.IsNotEmpty();
		}
		#endregion
	}
}
