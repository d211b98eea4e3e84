/*
 * Builds the palette of node items for a process diagram editor and reacts to double-clicks on
 * nodes already placed in the diagram. A static constructor scans this assembly once and maps node
 * class names to editor view-model interfaces. One double-click handler uses that map to open the
 * matching editor through a reflected generic call; a commit from a start-node editor can make the
 * owning view model refresh its available nodes. The other handler navigates from certain nodes to
 * the process definition they reference. Which palette items appear depends on the owner model
 * type, the process classification, the diagram's input/output variables and a project-wide batch
 * flag.
 */
using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renravel.Common.Attribute;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.View;

namespace Renravel.UI.View.ProcessEditor
{
    internal class ProcessNodeToolbox
    {
        /// <summary>
        /// Shared by all instances and filled once by the static constructor; keys are runtime
        /// class names of process nodes, values are the editor view-model interfaces to open for
        /// them.
        /// </summary>
        private static readonly Dictionary<string, Type> ProcessNodeTypes;
        /// <summary>
        /// Supplies everything the toolbox reads: owner model, process definition, diagram
        /// variables, build context, region manager and change monitor.
        /// </summary>
        private readonly IProcessEditorViewModel viewModel;

        //===========================================================================================================================
        // Constructors
        //===========================================================================================================================

        static ProcessNodeToolbox()
        {
            // Only interfaces whose names end in "EditorViewModel" are kept, and the key drops
            // that suffix and then the leading 'I'. TrimStart removes every leading 'I', not just
            // one. ToDictionary throws on a duplicate key, which would fail type initialization
            // and make the class unusable.
            ProcessNodeTypes = typeof(ProcessNodeToolbox).Assembly.GetInterfacesExtending<IProcessNodeViewModel>().Where(type => type.Name.EndsWith("EditorViewModel")).ToDictionary(type => type.Name.RemoveAll("EditorViewModel").TrimStart('I'));
        }

        public ProcessNodeToolbox(IProcessEditorViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        //===========================================================================================================================
        // Implementation
        //===========================================================================================================================

        public List<ProcessNodeToolboxDisplayItem> GetProcessNodes()
        {
            List<ProcessNodeToolboxDisplayItem> processNodeList = new List<ProcessNodeToolboxDisplayItem>();

            // The Reverse item is added only for reversal processes and comes first, sharing group
            // "1" with End.
            if (viewModel.IsReversal)
            {
                processNodeList.Add(CreateToolboxItem<ReverseNode>("1", "Reverse"));
            }

            processNodeList.Add(CreateToolboxItem<EndNode>("1", "End"));
            processNodeList.Add(CreateToolboxItem<CommentNode>("2", "Comment"));
            processNodeList.Add(CreateToolboxItem<AssignNode>("3", "Assign"));
            processNodeList.Add(CreateToolboxItem<CreateNode>("3", "Create"));
            processNodeList.Add(CreateToolboxItem<CreateFromNode>("3", "Create From"));
            processNodeList.Add(CreateToolboxItem<EvaluationNode>("3", "Evaluation"));
            processNodeList.Add(CreateToolboxItem<ListManagementNode>("3", "List Management"));
            // Ui Action needs both a page or gadget owner and an input/output variable that is a
            // list of the "UiAction" view element.
            if (IsPageOrGadget() && IsUiActionsParameterSupported())
            {
                processNodeList.Add(CreateToolboxItem<UiActionNode>("3", "Ui Action"));
            }
            if (IsPageOrGadget())
            {
                processNodeList.Add(CreateToolboxItem<CreateUiParametersNode>("3", "Set Parameters"));
            }
           
            processNodeList.Add(CreateToolboxItem<DecisionNode>("4", "Decision"));
            processNodeList.Add(CreateToolboxItem<TestConditionNode>("4", "Test Condition"));
            processNodeList.Add(CreateToolboxItem<TestDecisionNode>("4", "Test Decision"));
            processNodeList.Add(CreateToolboxItem<ValidationNode>("4", "Validation"));
            processNodeList.Add(CreateToolboxItem<RaiseErrorsNode>("4", "Raise Errors"));
            processNodeList.Add(CreateToolboxItem<DataLookupNode>("5", "Data Lookup"));
            processNodeList.Add(CreateToolboxItem<ListLookupNode>("5", "List Lookup"));
            processNodeList.Add(CreateToolboxItem<EventLookupNode>("5", "Event Lookup"));
            processNodeList.Add(CreateToolboxItem<EventDataLookupNode>("5", "Event Data Lookup"));

            if (IsPageOrGadget())
            {
                processNodeList.Add(CreateToolboxItem<SelectOptionsNode>("5", "Select Options"));
            }

            processNodeList.Add(CreateToolboxItem<ExecuteProcessNode>("6", "Run Behavior"));
            processNodeList.Add(CreateToolboxItem<RunWebServiceNode>("6", "Run Web Service"));
            processNodeList.Add(CreateToolboxItem<RunExternalProcessNode>("6", "Run External Process"));

            // Run Event needs a page or gadget owner whose process classification also carries the
            // UserInterface flag.
            if (IsPageOrGadget() && HasUserInterface())
            {
                processNodeList.Add(CreateToolboxItem<RunEventNode>("7", "Run Event"));
            }
            // Depends only on the project-wide setting, not on this process or its owner.
            if (IsBatchProcessingSupported())
            {
                processNodeList.Add(CreateToolboxItem<RunAsynchronousEventNode>("7", "Run Asynchronous"));
            }
            processNodeList.Add(CreateToolboxItem<ScheduleEventNode>("7", "Schedule Event"));

            if (IsPageOrGadget())
            {
                processNodeList.Add(CreateToolboxItem<RetrieveEventParametersNode>("7", "Get Inputs"));
                // Save is offered only when the diagram exposes an identity token or the
                // CurrentUser property.
                if (IsSaveSupported())
                {
                    processNodeList.Add(CreateToolboxItem<SaveNode>("7", "Save"));
                }

                // Delete uses the same UserInterface classification test as Run Event.
                if (HasUserInterface())
                {
                    processNodeList.Add(CreateToolboxItem<DeleteNode>("7", "Delete"));
                }
            }

            processNodeList.Add(CreateToolboxItem<RepeatNode>("8", "Repeat"));

            processNodeList.Add(CreateToolboxItem<CustomIlNode>("9", "Custom IL"));

            return processNodeList;
        }

        //===========================================================================================================================
        // UI Methods
        //===========================================================================================================================
        public void HandleMouseDoubleClick(ISelectableElement selectableElement)
        {
            // A double-click on empty space passes null and does nothing.
            if (selectableElement == null)
            {
                return;
            }

            // The lookup uses the node's runtime class name, so a node type with no matching
            // editor interface is silently ignored.
            if (selectableElement is IProcessNode processNode && ProcessNodeTypes.TryGetValue(processNode.GetType().Name, out Type editorType))
            {
                // The editor type is only known at runtime, so the private generic method is found
                // by name and closed over it. Renaming ShowEditorDialog would make GetMethod
                // return null and this call fail. The constraint always holds because every mapped
                // type extends IProcessNodeViewModel.
                GetType().GetMethod("ShowEditorDialog", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod).MakeGenericMethod(editorType).Invoke(this, new object[] { processNode });
            }
        }

        //===========================================================================================================================
        // UI Event Handlers
        //===========================================================================================================================
        public void HandleMouseDoubleClicked(ProcessNodeBase processNode)
        {
            // Used by the web service and external process branches, which navigate directly
            // instead of going through TryNavigateToProcessDefinition.
            IBuildContext buildContext = viewModel.ProjectDefinition.BuildContext;
            // Handle the Navigate to Process for a Execute Process Node.
            if (processNode is ExecuteProcessNode executeProcessNode && executeProcessNode.ModelDefinition != null && executeProcessNode.ProcessProperty != null)
            {
                TryNavigateToProcessDefinition(executeProcessNode.ProcessProperty);
                return;
            }

            // The branches form one else-if chain keyed on node type, so once a type matches, no
            // later branch runs even if its inner pattern fails.
            if (processNode.IsInstanceOf<ScheduleEventNode>())
            {
                // The extended property pattern fails rather than throws when EventSourceVariable
                // is null; navigation also requires an entity-typed event source and a process
                // property.
                if (processNode is ScheduleEventNode { EventSourceVariable.DataType: EntityTypeDefinitionAdapter, ProcessProperty: { } } scheduleEventNode)
                {
                    TryNavigateToProcessDefinition(scheduleEventNode.ProcessProperty);
                    return;
                }
            }
            // Handle the Navigate to Service Process of a Run Web Service Node.
            else if (processNode.IsInstanceOf<RunWebServiceNode>())
            {

                if (processNode is RunWebServiceNode { ServiceProcessDefinition: { } } runWebServiceNode)
                {
                    // Navigates without the signature-provider or override checks applied to
                    // process properties.
                    ModelNavigationService.Current.Navigate(runWebServiceNode.ServiceProcessDefinition, buildContext);
                    return;
                }
            }
            // Handle the Navigate to External Service Process of a Run External Process Node.
            else if (processNode.IsInstanceOf<RunExternalProcessNode>())
            {
                if (processNode is RunExternalProcessNode { ExternalProcessDefinition: { } } runExternalProcessNode)
                {
                    ModelNavigationService.Current.Navigate(runExternalProcessNode.ExternalProcessDefinition, buildContext);
                    return;
                }
            }
            // Handle the Navigate to Run Event Process of a Run Event Node.
            else if (processNode.IsInstanceOf<RunEventNode>())
            {

                if (processNode is RunEventNode { ProcessProperty: { } } runEventNode)
                {
                    TryNavigateToProcessDefinition(runEventNode.ProcessProperty);
                    return;
                }

            }
            // Handle the Navigate to Set Parameters Process of a Create UI Parameters Node.
            else if (processNode.IsInstanceOf<CreateUiParametersNode>())
            {
                if (processNode is CreateUiParametersNode { ProcessProperty: { } } createUiParametersNode)
                {
                    TryNavigateToProcessDefinition(createUiParametersNode.ProcessProperty);
                    return;
                }
            }
            // Handle the Navigate to Get Event Parameters Process of a Retrieve Event Parameter Node.
            else if (processNode.IsInstanceOf<RetrieveEventParametersNode>())
            {
                if (processNode is RetrieveEventParametersNode { ProcessProperty: { } } retrieveEventParameters)
                {
                    TryNavigateToProcessDefinition(retrieveEventParameters.ProcessProperty);
                    return;
                }
            }
            // Handle the Navigate to Service Process of an Asynchronous Event Node.
            else if (processNode.IsInstanceOf<RunAsynchronousEventNode>())
            {
                // Same entity-typed event source rule as Schedule Event; no return is needed
                // because this is the last branch.
                if (processNode is RunAsynchronousEventNode { EventSourceVariable.DataType: EntityTypeDefinitionAdapter, ProcessProperty: { } } runAsynchronousEventNode)
                {
                    TryNavigateToProcessDefinition(runAsynchronousEventNode.ProcessProperty);
                }
            }
        }

        //===========================================================================================================================
        // Action Methods
        //===========================================================================================================================
        private static ProcessNodeToolboxDisplayItem CreateToolboxItem<TModel>(string groupIdentifier, string name) where TModel : IProcessNode
        {
            // The item identifier is the model class name, while the display name is supplied
            // separately.
            return new ProcessNodeToolboxDisplayItem(typeof(TModel).Name, groupIdentifier, typeof(TModel), name);
        }

        private void TryNavigateToProcessDefinition(ProcessEntityDefinitionProperty processProperty)
        {
            // A signature provider has no implementation to open, so an information dialog
            // explains how to supply one.
            if (processProperty.IsSignatureProvider)
            {
                CreateUserInterfaceOverrideOfProcess(processProperty);
                return;
            }

            // don't navigate when the process is overridden
            if (!processProperty.ProcessDefinition.GetHasDerivedProcessDefinitions(viewModel.ProjectDefinition.BuildContext))
            {
                ModelNavigationService.Current.Navigate(processProperty.ProcessDefinition, viewModel.ProjectDefinition.BuildContext);
                return;
            }
        }

        private void CreateUserInterfaceOverrideOfProcess(ProcessEntityDefinitionProperty processProperty)
        {
            // The message names the template property and its owning entity so the user knows
            // where to override it.
            ConfirmationDialogService.Current.Show(ConfirmationType.Information, "This process has not been implemented.", $"To implement this process, override the {processProperty.Name} template on the {processProperty.Owner.Name} entity.");
        }

        // Use Reflection to Create an Open Generic Method
        [UsedImplicitly(ImplicitUseKindFlags.Access)]
        private void ShowEditorDialog<TEditorViewModel>(IProcessNode processNode) where TEditorViewModel : IProcessNodeViewModel
        {
            // The wait cursor is disposed when the using block ends, covering the whole navigation
            // call.
            using (WaitCursor.StartWait())
            {
                // The lambda parameter shadows the field, so this.viewModel is the diagram editor
                // and viewModel is the new node editor.
                NavigationService.Current.NavigateTo<TEditorViewModel>(viewModel.RegionManager, RegionNames.ViewBoundModalWindow, viewModel =>
                {
                    viewModel.SourceNode = processNode;
                    // The node editor shares the diagram's change monitor, so its edits are
                    // tracked together with the diagram.
                    viewModel.ChangeMonitor = this.viewModel.ChangeMonitor;
                    viewModel.ChangesCommitted += ProcessChangesCommitted;
                    // The cleanup action removes the handler, so the closed editor no longer holds
                    // a reference to this toolbox through the event.
                    viewModel.CleanupActions.Add(() => viewModel.ChangesCommitted -= ProcessChangesCommitted);
                });
            }
        }

        private void ProcessChangesCommitted(object sender, DataEditorEventArgs e)
        {
            if (IsPageOrGadget())
            {
                // Only commits from an editor whose source node is the start node trigger a
                // refresh, and only for page or gadget owners; other commits are ignored.
                if (e.EditorViewModel is IProcessNodeViewModel { SourceNode: StartNode })
                {
                    viewModel.RefreshAvailableNodes();
                }
            }
        }

        private bool IsSaveSupported()
        {
            // The pattern `is Property or RootProperty` binds before &&, so the second test needs
            // a property or root-property variable of a type named "User" with member name
            // "CurrentUser". Either that or any identity-token variable is enough.
            return viewModel.DiagramModel.DiagramContext.RetrieveInputOutputVariables().FirstOrDefault(variable => variable.IsIdentityToken) != null || viewModel.DiagramModel.DiagramContext.RetrieveInputOutputVariables().FirstOrDefault(variable => variable.VariableType is MiriRa.VariableDefinition.VariableType.Property or MiriRa.VariableDefinition.VariableType.RootProperty && variable.DataType.Name == "User" && variable.MemberName == "CurrentUser") != null;
        }

        private bool IsUiActionsParameterSupported()
        {
            // Resolves the "UiAction" view element so its Id can be compared with list element
            // types.
            IViewElementDefinition pageInstruction = MiriRa.View.ViewElementDefinitionService.Current.FindByName("UiAction");
            // True when any input/output variable is a list whose inner type has that element's
            // Id.
            return viewModel.DiagramModel.DiagramContext.RetrieveInputOutputVariables().Any(variable => variable.DataType.IsList() && variable.DataType.InnerTypeDefinition.Id == pageInstruction.Id);
        }

        private bool IsBulkOperationSupported()
        {
            IViewElementDefinition pageInstruction = MiriRa.View.ViewElementDefinitionService.Current.FindByName("PageInstruction");
            // Same list-element test as IsUiActionsParameterSupported, against the
            // "PageInstruction" view element.
            return viewModel.DiagramModel.DiagramContext.RetrieveInputOutputVariables().Any(variable => variable.DataType.IsList() && variable.DataType.InnerTypeDefinition.Id == pageInstruction.Id);
        }

        private bool HasUserInterface()
        {
            // HasFlag tests only the UserInterface bit, so processes with other flags set as well
            // still count.
            return viewModel.ProcessDefinition.Classification.HasFlag(ProcessClassificationType.UserInterface);
        }
        
        private bool IsPageOrGadget()
        {
            // Page and Gadget owners unlock Get Inputs, Set Parameters, Select Options and the
            // other interface-bound items.
            return viewModel.OwnerModel.ModelType.HasAnyMatch(Renravel.Common.ModelType.Page, Renravel.Common.ModelType.Gadget);
        }

        private bool IsBatchProcessingSupported()
        {
            // Reads the current project singleton rather than viewModel.ProjectDefinition.
            return MiriRa.Project.ProjectDefinition.Current.UsesBatchProcessing;
        }
    }
}
