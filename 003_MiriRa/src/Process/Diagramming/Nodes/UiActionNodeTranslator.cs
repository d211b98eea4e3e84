/*
 * Turns a UI action diagram node into instruction nodes: a create instruction for a dynamic
 * UiAction variable, with property assignments built from the node's settings. It then appends
 * further instructions to that create node that build the action's ElementNameList, UiParameters
 * and BehaviorParameters lists, filling each with Add instructions. View element names are
 * resolved against the diagram nodes of either the owning view or a parent view definition. If the
 * process has a list input/output variable of the UiAction element type, the new action is also
 * added to it. Any failure is logged and wrapped in an IlTranslationException that carries the
 * node description.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.Translation;

namespace MiriRa.Process.Diagramming.Nodes
{
  /// <summary>
  /// Translator class for the ui action node.
  /// </summary>
  public class UiActionNodeTranslator : ProcessNodeTranslatorBase
  {
    /// <summary>
    /// Mapping of view element display names to the element names used by the actions.
    /// </summary>
    private Dictionary<string, string> _actionMappingForNodeNameChanged;

    /// <summary>
    /// Custom Constructor.
    /// </summary>
    /// <param name="instructionNodeFactory">   The instruction node factory. </param>
    public UiActionNodeTranslator(IInstructionNodeFactory instructionNodeFactory) : base(instructionNodeFactory)
    {
      // Keys are view element display names and values are the names written to the ElementName
      // property; the map is consulted only when a static view element is chosen by id and no
      // matching diagram node exists, so that "Header" becomes "PageHeader", while an unmapped
      // name such as "Button" is kept as is.
      _actionMappingForNodeNameChanged = new Dictionary<string, string>();
      _actionMappingForNodeNameChanged.Add("Page", "DivPage");
      _actionMappingForNodeNameChanged.Add("Header", "PageHeader");
      _actionMappingForNodeNameChanged.Add("Region", "PageRegion");
      _actionMappingForNodeNameChanged.Add("Content", "PageContent");
      _actionMappingForNodeNameChanged.Add("Footer", "PageFooter");
    }

    /// <inheritdoc />
    public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
    {
      try
      {
        ProcessNodeTranslationHelper<UiActionNode> helper = new ProcessNodeTranslationHelper<UiActionNode>(
          (UiActionNode)sourceNode,
          context,
          processNodePath);

        // The variable type is the node's type definition replaced according to the current
        // operating context, so the created variable may have a different type than the one stored
        // on the node.
        ITypeDefinition dynamicVariableType = helper.SourceNode.TypeDefinition.FindReplacementType(context.OperatingContext);

        IVariableDefinition uiActionVariable = helper.CreateDynamicVariable("UiAction", dynamicVariableType);

        ICreateInstructionNode createUiActionNode = helper.CreateInstruction<ICreateInstructionNode>();
        createUiActionNode.TypeDefinition = uiActionVariable.DataType;
        createUiActionNode.VariableDefinition = uiActionVariable;

        // This must run after the variable and type are set on the create node, because it reads
        // the node's variable id to find the action's child list variables.
        AddItemListUiActionToContainer(helper, createUiActionNode);

        // The input/output lookup below takes the first variable whose type is a list with the
        // UiAction view element type as its inner type; when there is none, no Add instruction is
        // created.
        IViewElementDefinition uiActionViewElementType = ViewElementDefinitionService.Current.UiAction;

        //Assigning as Input/Output variable for Uiaction.
        IVariableDefinition uiActionVariableInputOutput =
          context.VariableContext.RetrieveInputOutputVariables().FirstOrDefault(variable => variable.DataType.IsList() && variable.DataType.InnerTypeDefinition.Id == uiActionViewElementType.Id);

        if (uiActionVariableInputOutput != null)
        {
          IListManagementInstructionNode addInputOutputInstructionNode =
            helper.AppendNewInstruction<IListManagementInstructionNode>(createUiActionNode);

          addInputOutputInstructionNode.ListActionType = ListActionType.Add;
          // The freshly created action variable is the item added, so the input/output list
          // collects each action built by this translator.
          addInputOutputInstructionNode.ListModifierItem = helper.CreateExpressionForVariable(uiActionVariable);
          addInputOutputInstructionNode.DestinationListVariable = helper.CreateExpressionForVariable(uiActionVariableInputOutput);
        }

        // Only the create node is returned; the list instructions are reached through the Append
        // calls made on it.
        return createUiActionNode;
      }
      catch (Exception exception)
      {
        var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);

        ExceptionLogger.LogException(
          exception,
          "translating node [{0}] on process [{1}]",
          sourceNode,
          processDefinition);

        // Every exception is rethrown as an IlTranslationException with the original as its inner
        // exception, and the node description is read under ExceptionLogger.Try so a failure there
        // does not replace the original error.
        throw new IlTranslationException(
          "Error translating Ui Action shape",
          exception)
        {
          TranslationErrorDescription = ExceptionLogger.Try<string>(() => sourceNode.Description)
        };
      }
    }

    /// <summary>
    /// Adds the item List container for managing more elements trough a lists
    /// </summary>
    /// <param name="helper"> The Helper </param>
    /// <param name="createUiActionNode">The Create Interface Node</param>
    private void AddItemListUiActionToContainer(
      ProcessNodeTranslationHelper<UiActionNode> helper,
      ICreateInstructionNode createUiActionNode)
    {
      var sourceNode = helper.SourceNode;

      // The dynamic element name is the fallback; it is replaced below when a static element is
      // selected.
      var actionName = sourceNode.SelectedDynamicViewElementName;

      // A diagram node matching the selected static element id in the container view takes
      // precedence, and its behavior access name becomes the action name.
      var viewDiagramNode = GetPossibleContainerView(helper, sourceNode).FirstOrDefault(node => node.Id == sourceNode.SelectedStaticViewElementDiagramNodeId);

      if (viewDiagramNode != null)
      {
        actionName = viewDiagramNode.BehaviorAccessElementName;
      }
      else if(sourceNode.SelectedStaticViewElementId != null)
      {
        // With no matching diagram node but a static element id, the name comes from the element
        // definition's display name; if no definition is found, the action name becomes null
        // rather than falling back to the dynamic name.
        var selectedViewDefinition = ViewElementDefinitionService.Current.FindById(sourceNode.SelectedStaticViewElementId);

        actionName = selectedViewDefinition?.DisplayName;

        if (actionName.IsNotEmpty() && _actionMappingForNodeNameChanged.ContainsKey(actionName))
        {
          actionName = _actionMappingForNodeNameChanged[actionName];
        }        
      }

      var assignmentItems = new List<VariableAssignmentItem>
      {
        helper.CreatePropertyAssignment("Instruction", sourceNode.Instruction),
        helper.CreatePropertyAssignment("PrePostProcessorTag", sourceNode.PrePostProcessorTag),
        helper.CreatePropertyAssignment("Context", sourceNode.Context),
        helper.CreatePropertyAssignment("ElementName", actionName),
        helper.CreatePropertyAssignment("Id", sourceNode.SelectedViewElementIdSuffixExpression),
        helper.CreatePropertyAssignment("ViewElement", sourceNode.ViewElementExpression),
        helper.CreatePropertyAssignment("ViewElements", sourceNode.ViewElementsExpression),
        helper.CreatePropertyAssignment("Value", sourceNode.ValueExpression),
        helper.CreatePropertyAssignment("File", sourceNode.FileExpression),
        helper.CreatePropertyAssignment("Files", sourceNode.FilesExpression),
        helper.CreatePropertyAssignment("BehaviorEvent", sourceNode.BehaviorProcessEvent)
      };

      // Properties keeps only non-null assignment items from this list.
      createUiActionNode.Properties = assignmentItems.Where(item => item != null);

      CompleteProperties(assignmentItems, createUiActionNode, sourceNode, helper);

      // With no element name list ids, no ElementNameList instructions are created and the method
      // ends here.
      if (sourceNode.ElementNameListIds == null || !sourceNode.ElementNameListIds.IsNotEmpty())
      {
        return;
      }

      ICreateInstructionNode createInterfaceListNode = helper.AppendNewInstruction<ICreateInstructionNode>(createUiActionNode);

      string actionVariableId = createUiActionNode.VariableDefinition.VariableId;

      // The list variable is located by path, the action variable id followed by
      // ".ElementNameList"; for an action variable id "X" this looks up "X.ElementNameList".
      IVariableDefinition actionVariable = helper.FindVariable(actionVariableId + ".ElementNameList");

      createInterfaceListNode.TypeDefinition = actionVariable.DataType;
      createInterfaceListNode.VariableDefinition = actionVariable;

      // Ids that match no diagram node in the container view are skipped silently; each match adds
      // its behavior access element name as a string literal to the list.
      foreach (var viewElementId in sourceNode.ElementNameListIds)
      {
        var viewDiagramElement =
          GetPossibleContainerView(helper, sourceNode).FirstOrDefault(node => node.Id == viewElementId);

        if (viewDiagramElement == null)
        {
          continue;
        }

        IListManagementInstructionNode addListItemIntructionNode = helper.AppendNewInstruction<IListManagementInstructionNode>(createInterfaceListNode);
        addListItemIntructionNode.ListActionType = ListActionType.Add;
        addListItemIntructionNode.ListModifierItem = helper.CreateStringLiteralExpression(viewDiagramElement.BehaviorAccessElementName);
        addListItemIntructionNode.DestinationListVariable = helper.CreateExpressionForVariable(actionVariable);
      }
    }

    /// <summary>
    /// Retrieves the possible container view definition for the view diagram node elements, if applies
    /// </summary>
    /// <param name="helper"> The Helper </param>
    /// <param name="sourceNode"> The Source  </param>
    /// <returns> The view diagram node colection obtained </returns>
    private IEnumerable<ViewDiagramNode> GetPossibleContainerView(ProcessNodeTranslationHelper<UiActionNode> helper, UiActionNode sourceNode)
    {
      // By default the container is the process owner, which this cast requires to be a view
      // element container definition.
      IViewElementContainerDefinition contextViewDefinition = (IViewElementContainerDefinition)helper.ProcessOwner;

      // Only when the node's context is exactly "Parent" and a parent view id is set are the
      // diagram nodes taken from that parent view definition instead.
      if (sourceNode.Context == "Parent" && sourceNode.ParentContextViewDefinitionId != null)
      {
        contextViewDefinition = ViewDefinitionService.Current.FindById(sourceNode.ParentContextViewDefinitionId);
      }

      return contextViewDefinition.RetrieveAllDiagramNodes();
    }

    /// <summary>
    /// Fills the ui parameters and behavior parameters of the translated node.
    /// </summary>
    /// <param name="assignmentItems">    The assignment that contains the configuration for the node  </param>
    /// <param name="createUiActionNode"> The create ui action node. </param>
    /// <param name="clientDefinition">   The client definition. </param>
    /// <param name="helper">             The helper. </param>
    private void CompleteProperties(
      List<VariableAssignmentItem> assignmentItems, 
      ICreateInstructionNode createUiActionNode,
      UiActionNode clientDefinition,
      ProcessNodeTranslationHelper<UiActionNode> helper)
    {
      // The UiParameters variable is looked up unconditionally, but its list is created only when
      // at least one of the three parameter sources below has content.
      IVariableDefinition uiParametersActionVariable = helper.FindVariable(createUiActionNode.VariableDefinition.VariableId + ".UiParameters");
      if (clientDefinition.DynamicUiParametersExpression != null ||
          clientDefinition.DynamicUiParametersBuilderCollection.IsNotEmpty() ||
          clientDefinition.StaticUiParameters.IsNotEmpty())
      {
        ICreateInstructionNode createInterfaceDynamicParamNode = helper.AppendNewInstruction<ICreateInstructionNode>(createUiActionNode);
        createInterfaceDynamicParamNode.VariableDefinition = uiParametersActionVariable;
        createInterfaceDynamicParamNode.TypeDefinition = uiParametersActionVariable.DataType;
      }

      // A dynamic parameters expression takes precedence: when it is set, the builder collection
      // is ignored entirely, although static parameters are still added afterwards.
      if (clientDefinition.DynamicUiParametersExpression != null)
      {
        IListManagementInstructionNode addParameterInstructionNode = helper.AppendNewInstruction<IListManagementInstructionNode>(createUiActionNode);
        addParameterInstructionNode.ListActionType = ListActionType.Add;
        addParameterInstructionNode.DestinationListVariable = helper.CreateExpressionForVariable(uiParametersActionVariable);
        // This entry sets UiParameters on the named expression, while the per-field entries built
        // by the helper method below set Expression instead.
        addParameterInstructionNode.UiParameter = new NamedExpression
        {
          UiParameters = clientDefinition.DynamicUiParametersExpression,
          Name = "UiParameters"
        };
      }
      else if(clientDefinition.DynamicUiParametersBuilderCollection.IsNotEmpty())
      {
        // dynamic ui parameters expressions
        foreach(var dynamicParameterExpressionItem in clientDefinition.DynamicUiParametersBuilderCollection)
        {
          var viewDiagramNodeItem = 
            GetPossibleContainerView(helper, clientDefinition).FirstOrDefault(node => node.Id == dynamicParameterExpressionItem.TargetElementId);

          // Builder items whose target element has no diagram node in the container view, or that
          // have no value expression, add nothing.
          if (viewDiagramNodeItem != null && dynamicParameterExpressionItem.ValueExpression != null)
          {
            AddParameterContainingFieldNameToUiParametersList(
              viewDiagramNodeItem.BehaviorAccessElementName,
              dynamicParameterExpressionItem.ValueExpression,
              helper,
              createUiActionNode,
              uiParametersActionVariable);
          }
        }
      }

      // check and add static values expressions
      if (clientDefinition.StaticUiParameters.IsNotEmpty())
      {
        // Each static parameter's key becomes the field name, and entries without a value
        // expression are skipped.
        foreach (var staticParameter in clientDefinition.StaticUiParameters)
        {
          if (staticParameter.Value.ValueExpression != null)
          {
            AddParameterContainingFieldNameToUiParametersList(
              staticParameter.Key,
              staticParameter.Value.ValueExpression,
              helper,
              createUiActionNode,
              uiParametersActionVariable);
          }
        }
      }

      // Behavior parameters get their own list variable, found by path as the action variable id
      // followed by ".BehaviorParameters", and it is created only when there is at least one
      // parameter.
      if (!clientDefinition.BehaviorParameters.IsNullOrEmpty())
      {
        IVariableDefinition behaviorActionVariable = helper.FindVariable(createUiActionNode.VariableDefinition.VariableId + ".BehaviorParameters");
        
        ICreateInstructionNode createBehaviorParameterNode = helper.AppendNewInstruction<ICreateInstructionNode>(createUiActionNode);
        createBehaviorParameterNode.VariableDefinition = behaviorActionVariable;
        createBehaviorParameterNode.TypeDefinition = behaviorActionVariable.DataType;

        foreach (var parameter in clientDefinition.BehaviorParameters)
        {
          // Parameters with an empty name or an empty value are skipped, though the list itself
          // has already been created.
          if (parameter.Name.IsNullOrEmpty() || parameter.Value.IsNullOrEmpty())
          {
            continue;
          }

          // The same helper is reused with the behavior parameters variable as the target, so
          // these entries go to the BehaviorParameters list, not UiParameters.
          AddParameterContainingFieldNameToUiParametersList(
            Convert.ToString(parameter.Name),
             parameter.Value,
             helper,
             createUiActionNode,
            behaviorActionVariable);          
        }
      }
    }

    /// <summary> 
    /// Add parameter containing fieldName to behavior and Ui parameter list.
    /// </summary>    
    /// <param name="fieldName">            Name of the field.  </param>
    /// <param name="valueExpression">      The value expression.  </param>
    /// <param name="helper">               The helper.    </param>
    /// <param name="uiActionNode">         The uiaction node.  </param>
    /// <param name="listNodeVariable">     The list node variable.  </param>
    private void AddParameterContainingFieldNameToUiParametersList(
      string fieldName,
      IExpression valueExpression,
      ProcessNodeTranslationHelper<UiActionNode> helper,
      ICreateInstructionNode uiActionNode,
      IVariableDefinition listNodeVariable)
    {
      // Each call appends a separate Add instruction to the create node, so one call is made per
      // parameter.
      IListManagementInstructionNode listManagementInstructionNode =
            helper.AppendNewInstruction<IListManagementInstructionNode>(uiActionNode);
      listManagementInstructionNode.ListActionType = ListActionType.Add;
      // The destination is whichever list variable the caller passes, either UiParameters or
      // BehaviorParameters.
      listManagementInstructionNode.DestinationListVariable = helper.CreateExpressionForVariable(listNodeVariable);
      // The field name and value travel together as a named expression, so each list item records
      // which field its value belongs to.
      listManagementInstructionNode.UiParameter = new NamedExpression
      {
        Expression = valueExpression,
        Name = fieldName
      };
    }
  }
}
