/*
 * Backs the editor for a process node that performs a UI action on a view element. When
 * UiActionNode is set, InitializeNodeEditorViewModel copies the node's stored settings into
 * bindable properties. The user then picks a context (the owning view or a parent view), a static
 * or dynamic view element and one of its UI actions, and ReloadUiActionContent turns on only the
 * inputs that action defines. ViewModel_PropertyChanged listens to this instance's own change
 * notifications to clear dependent selections and mark the editor dirty. CommitChanges first
 * completes a pending list add or edit, and UpdateNode writes the properties back onto the node,
 * parsing expression text against the diagram context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.View;
using MiriRa.VariableDefinition;
using Prism.Commands;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Properties that depend on other properties raise their own changing and changed
    /// notifications from the setters of the properties they depend on, so the bindings refresh
    /// together. Most reactions to a change (clearing selections, regenerating lists, marking
    /// dirty) live in ViewModel_PropertyChanged, which the constructor subscribes to this
    /// instance's PropertyChanged event.
    /// </summary>
    public class UiActionNodeEditorViewModel : ProcessNodeViewModelBase, IUiActionNodeEditorViewModel
    {
        #region Private Fields

        /// <summary>
        /// Created once in the constructor and exposed as SelectedElementNameListElements. Its
        /// CollectionChanged event marks the editor dirty on add or remove, and UpdateNode stores
        /// the Ids of its nodes on the node.
        /// </summary>
        private readonly ObservableCollection<ViewDiagramNode> elementNameListElements;
        private string selectedContext;
        private ViewElementUiActionDefinition selectedUiAction;
        private bool showOptions;
        private UiActionNode uiActionNode;
        /// <summary>
        /// Cache written on every read of CurrentViewElementContainer, so it holds whichever
        /// container the last read resolved.
        /// </summary>
        private IViewElementContainerDefinition iViewElementContainerDefinition;
        /// <summary>
        /// Replaced by GenerateDynamicOptionDisplay on every read of AvailableDynamicViewElements,
        /// so Clear in ToggleViewUiBindings acts on the instance built by the previous read.
        /// </summary>
        private ObservableCollection<UiActionViewElementDisplay> availableDynamicViewElements;
        private ObservableCollection<UiActionViewElementDisplay> availableStaticViewElements;
        private ViewDiagramNode currentUiParameterBuilderElement;
        private string currentUiParameterBuilderValue;
        private bool inAddMode;
        private bool inEditMode;
        private ObservableCollection<IViewElementContainerDefinition> availableBehaviorViewElementContainerDefinitions;
        private IEnumerable<VariableAssignmentData> behaviorParameters;
        private ProcessEntityDefinitionProperty behaviorProcessProperty;
        private IViewElementContainerDefinition selectedBehaviorViewElementContainer;
        private DelegateCommand addElementNameListElementCommand;
        private DelegateCommand<ViewDiagramNode> deleteElementNameListElementCommand;
        private DelegateCommand addUiParameterCommand;
        private DelegateCommand<UiParameterEntry> editUiParameterCommand;
        private DelegateCommand<UiParameterEntry> deleteTargetUiParameterCommand;
        private ILibraryDefinition libraryDefinition;
        private bool showParentViewChooser;
        private IViewDefinition selectedParentViewDefinition;
        private string selectedViewElementIdSuffixText;
        private ViewDiagramNode elementNameListViewElementToAdd;
        /// <summary>
        /// Keyed by static parameter name. ConstructStaticUiParameters fills it with
        /// Dictionary.Add, so a second parameter with the same name throws ArgumentException.
        /// </summary>
        private Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression> staticUiActionUiParameters;
        private List<UiActionNodeStaticUiParameterFieldNameExpression> sortedStaticUiActionUiParameters;
        private bool isDynamicViewElement;
        private string dynamicViewElementName;
        private UiActionViewElementDisplay selectedStaticViewElement;
        private UiActionViewElementDisplay selectedDynamicViewElement;
        /// <summary>
        /// Called by the add and edit command handlers after they set the matching mode flag. The
        /// constructor sets defaults that only assign the flag again.
        /// </summary>
        private Action<bool> toggleAddModeAction;
        private Action<bool> toggleEditModeAction;
        private Action onPropertyChangedAction;
        private bool hasViewElementListInput;
        private string viewElementListLabel;
        private string viewElementListDescription;
        private string viewElementListExpressionText;
        private bool hasViewElementInput;
        private string viewElementLabel;
        private string viewElementDescription;
        private string viewElementExpressionText;
        private bool hasElementNameListInput;
        private string elementNameListLabel;
        private string elementNameListDescription;
        private bool hasValueInput;
        private string valueLabel;
        private string valueDescription;
        private string valueExpressionText;
        private bool hasFileInput;
        private string fileLabel;
        private string fileDescription;
        private string fileExpressionText;
        private bool hasFilesInput;
        private string filesLabel;
        private string filesDescription;
        private string filesExpressionText;
        private bool hasDynamicUiParameterListInput;
        private bool hasBehaviorUiParameterListInput;
        private string behaviorEvent;
        private ObservableCollection<UiParameterEntry> dynamicUiParameterBuilderCollection;
        private UiParameterEntry currentUiParameterBuilderEntry;
        private string dynamicUiParameterListLabel;
        private string dynamicUiParameterListAdditionalLabel;
        private string dynamicUiParameterListDescription;
        private string dynamicUiParameterListExpressionText;
        private bool hasStaticUiParameterListInput;

        /// <summary>
        /// Display names of the page region definitions that SpecialRegionViewElements keeps.
        /// List.Contains compares strings case-sensitively, so a definition named "header" is left
        /// out.
        /// </summary>
        private List<string> CategoryValue { get; }

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Opens add mode for a new element name list entry. The same InAddMode flag is used by the
        /// UI parameter builder, and PerformAdd decides which list receives the entry by which
        /// field is filled.
        /// </summary>
        public DelegateCommand AddElementNameListElementCommand
        {
            get => addElementNameListElementCommand;
            set
            {
                if (Equals(addElementNameListElementCommand, value))
                    return;
                OnPropertyChanging(nameof(AddElementNameListElementCommand));
                addElementNameListElementCommand = value;
                OnPropertyChanged(nameof(AddElementNameListElementCommand));
            }
        }

        /// <summary>
        /// Removes a node from SelectedElementNameListElements. It can run only while InAddMode is
        /// false; edit mode does not disable it.
        /// </summary>
        public DelegateCommand<ViewDiagramNode> DeleteElementNameListElementCommand
        {
            get => deleteElementNameListElementCommand;
            set
            {
                OnPropertyChanging(nameof(DeleteElementNameListElementCommand));
                if (Equals(DeleteElementNameListElementCommand, value))
                    return;
                deleteElementNameListElementCommand = value;
                OnPropertyChanged(nameof(DeleteElementNameListElementCommand));
            }
        }

        /// <summary>
        /// Starts adding a dynamic UI parameter builder entry. It is disabled while an add or edit
        /// is pending.
        /// </summary>
        public DelegateCommand AddUiParameterCommand
        {
            get => addUiParameterCommand;
            set
            {
                if (Equals(addUiParameterCommand, value))
                    return;
                OnPropertyChanging(nameof(AddUiParameterCommand));
                addUiParameterCommand = value;
                OnPropertyChanged(nameof(AddUiParameterCommand));
            }
        }

        /// <summary>
        /// Copies an existing builder entry into the scratch fields for editing.
        /// </summary>
        public DelegateCommand<UiParameterEntry> EditUiParameterCommand
        {
            get => editUiParameterCommand;
            set
            {
                OnPropertyChanging(nameof(EditUiParameterCommand));
                if (Equals(EditUiParameterCommand, value))
                    return;
                editUiParameterCommand = value;
                OnPropertyChanged(nameof(EditUiParameterCommand));
            }
        }

        /// <summary>
        /// Removes a builder entry from DynamicUiParameterBuilderCollection. That raises a Remove
        /// event, which marks the editor dirty.
        /// </summary>
        public DelegateCommand<UiParameterEntry> DeleteTargetElementCommand
        {
            get => deleteTargetUiParameterCommand;
            set
            {
                OnPropertyChanging(nameof(DeleteTargetElementCommand));
                if (Equals(DeleteTargetElementCommand, value))
                    return;
                deleteTargetUiParameterCommand = value;
                OnPropertyChanged(nameof(DeleteTargetElementCommand));
            }
        }

        /// <summary>
        /// Taken from the diagram context, so every service query in this class is scoped to the
        /// diagram's operating context.
        /// </summary>
        public override IOperatingContext OperatingContext => DiagramContext.OperatingContext;

        /// <summary>
        /// The base stores the node untyped. The getter casts it to UiActionNode, which throws
        /// InvalidCastException if the base holds another node type. The lists named in the setter
        /// are all derived from the node's owner model, so they are re-announced whenever the node
        /// changes.
        /// </summary>
        public UiActionNode SourceNode
        {
            get => (UiActionNode)base.SourceNode;
            set
            {
                OnPropertyChanging(nameof(AvailableParentViewDefinitions));
                OnPropertyChanging(nameof(CurrentViewElementContainer));
                OnPropertyChanging(nameof(AllAvailableElements));
                OnPropertyChanging(nameof(AvailableElementNameListElements));
                OnPropertyChanging(nameof(AvailableDynamicViewElements));
                OnPropertyChanging(nameof(AvailableParameterElements));
                OnPropertyChanging(nameof(UiActionNode));
                OnPropertyChanging(nameof(SourceNode));
                if (Equals(SourceNode, value))
                    return;
                base.SourceNode = value;
                OnPropertyChanged(nameof(AvailableParentViewDefinitions));
                OnPropertyChanged(nameof(CurrentViewElementContainer));
                OnPropertyChanged(nameof(AllAvailableElements));
                OnPropertyChanged(nameof(AvailableElementNameListElements));
                OnPropertyChanged(nameof(AvailableDynamicViewElements));
                OnPropertyChanged(nameof(AvailableParameterElements));
                OnPropertyChanged(nameof(UiActionNode));
                OnPropertyChanged(nameof(SourceNode));
            }
        }

        public ILibraryDefinition LibraryDefinition
        {
            get => libraryDefinition;
            set
            {
                if (Equals(libraryDefinition, value))
                    return;
                OnPropertyChanging(nameof(LibraryDefinition));
                libraryDefinition = value;
                OnPropertyChanged(nameof(LibraryDefinition));
            }
        }

        public bool ShowParentViewChooser
        {
            get => showParentViewChooser;
            set
            {
                if (showParentViewChooser == value)
                    return;
                OnPropertyChanging(nameof(ShowParentViewChooser));
                showParentViewChooser = value;
                OnPropertyChanged(nameof(ShowParentViewChooser));
            }
        }

        /// <summary>
        /// Re-queried on every read. It lists every view definition in the operating context except
        /// the one that owns this diagram, so a view cannot be picked as its own parent.
        /// </summary>
        public List<IViewDefinition> AvailableParentViewDefinitions =>
            ViewDefinitionService.Current.RetrieveDefinitions(OperatingContext)
                .Where(x => x.Id != SourceNode.DiagramContext.OwnerModelDefinition.Id).ToList();

        //  A property to model the View chosen in the parent context
        public IViewDefinition SelectedParentViewDefinition
        {
            get => selectedParentViewDefinition;
            set
            {
                if (Equals(selectedParentViewDefinition, value))
                    return;
                // CurrentViewElementContainer returns this view when the context is "Parent", so
                // every list derived from the container is announced as changed along with it.
                OnPropertyChanging(nameof(CurrentViewElementContainer));
                OnPropertyChanging(nameof(AllAvailableElements));
                OnPropertyChanging(nameof(AvailableElementNameListElements));
                OnPropertyChanging(nameof(AvailableDynamicViewElements));
                OnPropertyChanging(nameof(AvailableParameterElements));
                OnPropertyChanging(nameof(AvailableStaticViewElements));
                OnPropertyChanging(nameof(SelectedParentViewDefinition));
                selectedParentViewDefinition = value;
                OnPropertyChanged(nameof(CurrentViewElementContainer));
                OnPropertyChanged(nameof(AllAvailableElements));
                OnPropertyChanged(nameof(AvailableElementNameListElements));
                OnPropertyChanged(nameof(AvailableDynamicViewElements));
                OnPropertyChanged(nameof(AvailableParameterElements));
                OnPropertyChanged(nameof(AvailableStaticViewElements));
                OnPropertyChanged(nameof(SelectedParentViewDefinition));
            }
        }

        //  Property to get the FLOWCHART RELATIVE view based on the selected orientation i.e. Parent or current
        public IViewElementContainerDefinition CurrentViewElementContainer
        {
            // Example: context "Parent" with a parent view chosen gives that view. "Parent" with
            // no view chosen, "Current", or a null context gives the diagram's owner model. The
            // cast of the owner model throws if it does not implement
            // IViewElementContainerDefinition.
            get
            {
                if (SelectedContext == "Parent" && SelectedParentViewDefinition != null)
                {
                    this.iViewElementContainerDefinition = SelectedParentViewDefinition;
                    return this.iViewElementContainerDefinition;
                }

                this.iViewElementContainerDefinition =
                    (IViewElementContainerDefinition)SourceNode.DiagramContext.OwnerModelDefinition;
                return this.iViewElementContainerDefinition;
            }
            set
            {
                if (object.Equals(iViewElementContainerDefinition, value))
                    return;
                if (SelectedContext == "Parent" && SelectedParentViewDefinition != null)
                {
                    OnPropertyChanging(nameof(AllAvailableElements));
                    OnPropertyChanging(nameof(AvailableElementNameListElements));
                    OnPropertyChanging(nameof(AvailableDynamicViewElements));
                    OnPropertyChanging(nameof(AvailableParameterElements));
                    OnPropertyChanging(nameof(CurrentViewElementContainer));
                    this.iViewElementContainerDefinition = SelectedParentViewDefinition;
                    OnPropertyChanged(nameof(AllAvailableElements));
                    OnPropertyChanged(nameof(AvailableElementNameListElements));
                    OnPropertyChanged(nameof(AvailableDynamicViewElements));
                    OnPropertyChanged(nameof(AvailableParameterElements));
                    OnPropertyChanged(nameof(CurrentViewElementContainer));
                }

                OnPropertyChanging(nameof(AllAvailableElements));
                OnPropertyChanging(nameof(AvailableElementNameListElements));
                OnPropertyChanging(nameof(AvailableDynamicViewElements));
                OnPropertyChanging(nameof(AvailableParameterElements));
                OnPropertyChanging(nameof(CurrentViewElementContainer));
                this.iViewElementContainerDefinition =
                    (IViewElementContainerDefinition)SourceNode.DiagramContext.OwnerModelDefinition;
                OnPropertyChanged(nameof(AllAvailableElements));
                OnPropertyChanged(nameof(AvailableElementNameListElements));
                OnPropertyChanged(nameof(AvailableDynamicViewElements));
                OnPropertyChanged(nameof(AvailableParameterElements));
                OnPropertyChanged(nameof(CurrentViewElementContainer));
            }
        }

        /// <summary>
        /// Raw text for the element Id suffix. UpdateNode parses it into
        /// SelectedViewElementIdSuffixExpression, and InitializeNodeEditorViewModel restores it
        /// with Convert.ToString.
        /// </summary>
        public string SelectedViewElementIdSuffixText
        {
            get => selectedViewElementIdSuffixText;
            set
            {
                if (string.Equals(selectedViewElementIdSuffixText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(SelectedViewElementIdSuffixText));
                selectedViewElementIdSuffixText = value;
                OnPropertyChanged(nameof(SelectedViewElementIdSuffixText));
            }
        }

        /// <summary>
        /// A new list on each read. Other members compare the selected entry against these literals
        /// with ordinal equality, so they must stay spelled exactly like this.
        /// </summary>
        public List<string> AvailableContexts =>
            new List<string>() { "Current", "Parent" };

        public string SelectedContext
        {
            get => selectedContext;
            set
            {
                if (string.Equals(selectedContext, value, StringComparison.Ordinal))
                    return;
                // Every element list and chooser depends on the container chosen by the context,
                // so they are all re-announced here.
                OnPropertyChanging(nameof(CurrentViewElementContainer));
                OnPropertyChanging(nameof(AllAvailableElements));
                OnPropertyChanging(nameof(AvailableElementNameListElements));
                OnPropertyChanging(nameof(AvailableDynamicViewElements));
                OnPropertyChanging(nameof(AvailableParameterElements));
                OnPropertyChanging(nameof(AvailableStaticViewElements));
                OnPropertyChanging(nameof(SelectedContext));
                selectedContext = value;
                OnPropertyChanged(nameof(CurrentViewElementContainer));
                OnPropertyChanged(nameof(AllAvailableElements));
                OnPropertyChanged(nameof(AvailableElementNameListElements));
                OnPropertyChanged(nameof(AvailableDynamicViewElements));
                OnPropertyChanged(nameof(AvailableParameterElements));
                OnPropertyChanged(nameof(AvailableStaticViewElements));
                OnPropertyChanged(nameof(AvailableUiActions));
                OnPropertyChanged(nameof(SelectedStaticViewElement));
                OnPropertyChanged(nameof(IsElementSelected));
                OnPropertyChanged(nameof(ShowFilterBox));
                OnPropertyChanged(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanged(nameof(SelectedDynamicViewElement));
                OnPropertyChanged(nameof(SelectedContext));
                // The parent view chooser is shown only for "Parent". ClearNodeEditorSettings then
                // drops the action, parent view, element selections and all action inputs, because
                // they belonged to the previous container. After switching to "Parent" the user
                // therefore has to choose a parent view again.
                ShowParentViewChooser = selectedContext == "Parent";
                ClearNodeEditorSettings();
            }
        }

        /// <summary>
        /// Example: with IsDynamicViewElement false and a static element selected, it returns that
        /// element's actions sorted by Description. With it true and a dynamic element selected, it
        /// returns the dynamic element's actions. In any other case, such as dynamic mode with only
        /// a static selection, it returns null.
        /// </summary>
        public IEnumerable<ViewElementUiActionDefinition> AvailableUiActions
        {
            get
            {
                if (SelectedStaticViewElement != null && IsDynamicViewElement == false)
                {
                    return SelectedStaticViewElement.ViewElementDefinition.UiActions
                        .ToList().OrderBy(element => element.Description);
                }

                if (IsDynamicViewElement && SelectedDynamicViewElement != null)
                {
                    return SelectedDynamicViewElement.ViewElementDefinition.UiActions.ToList()
                        .OrderBy(element => element.Description);
                }

                return null;
            }
        }

        public ViewElementUiActionDefinition SelectedUiAction
        {
            get => selectedUiAction;
            set
            {
                if (Equals(selectedUiAction, value))
                    return;
                // ShowUiParametersBuilder reads the action's dynamic parameter input, so it is
                // re-announced with the action.
                OnPropertyChanging(nameof(ShowUiParametersBuilder));
                OnPropertyChanging(nameof(SelectedUiAction));
                selectedUiAction = value;
                OnPropertyChanged(nameof(ShowUiParametersBuilder));
                OnPropertyChanged(nameof(SelectedUiAction));
                // Rebuilds the input flags, labels and static parameters for the new action, then
                // has the view rebuild itself for them. This wipes every expression text, so
                // callers that restore texts must set them after choosing the action.
                ReloadUiActionContent();
                View.InitializeView();
            }
        }

        /// <summary>
        /// Narrows all diagram nodes of the current container to view element nodes, keeping the
        /// sort by BehaviorAccessElementName.
        /// </summary>
        public List<ViewElementDiagramNode> AvailableElementNameListElements =>
            AllAvailableElements.OfType<ViewElementDiagramNode>().ToList();

        /// <summary>
        /// Always the same collection instance, so bindings and the CollectionChanged subscription
        /// stay attached for the view model's lifetime.
        /// </summary>
        public ObservableCollection<ViewDiagramNode> SelectedElementNameListElements => elementNameListElements;

        /// <summary>
        /// Scratch selection while adding to the element name list. PerformAdd moves it into the
        /// list and resets it to null.
        /// </summary>
        public ViewDiagramNode ElementNameListViewElementToAdd
        {
            get => elementNameListViewElementToAdd;
            set
            {
                if (object.Equals(elementNameListViewElementToAdd, value))
                    return;
                OnPropertyChanging(nameof(ElementNameListViewElementToAdd));
                elementNameListViewElementToAdd = value;
                OnPropertyChanged(nameof(ElementNameListViewElementToAdd));
            }
        }

        /// <summary>
        /// InitializeNodeEditorViewModel replaces this with clones of the node's entries, so edits
        /// made before a commit do not change the node's own objects. UpdateNode then assigns this
        /// dictionary to the node.
        /// </summary>
        public Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression> StaticUiActionUiParameters
        {
            get => staticUiActionUiParameters;
            set
            {
                OnPropertyChanging(nameof(StaticUiActionUiParameters));
                if (object.Equals(StaticUiActionUiParameters, value))
                    return;
                staticUiActionUiParameters = value;
                OnPropertyChanged(nameof(StaticUiActionUiParameters));
            }
        }

        public List<UiActionNodeStaticUiParameterFieldNameExpression> SortedStaticUiActionUiParameters
        {
            get => sortedStaticUiActionUiParameters;
            set
            {
                OnPropertyChanging(nameof(SortedStaticUiActionUiParameters));
                if (object.Equals(SortedStaticUiActionUiParameters, value))
                    return;
                sortedStaticUiActionUiParameters = value;
                OnPropertyChanged(nameof(SortedStaticUiActionUiParameters));
            }
        }

        /// <summary>
        /// Has no setter. InitializeNodeEditorViewModel sets the field to true and raises the
        /// notification itself. Until then the filter box, element chooser and suffix entry all
        /// stay hidden.
        /// </summary>
        public bool ShowOptions
        {
            get => showOptions;
        }

        /// <summary>
        /// Together with a chosen action, this is what CanExecuteOkCommand requires.
        /// </summary>
        public bool IsElementSelected => SelectedStaticViewElement != null || SelectedDynamicViewElement != null;

        public bool ShowFilterBox => ShowOptions && IsElementSelected;

        public bool IsDynamicViewElement
        {
            get => isDynamicViewElement;
            set
            {
                if (isDynamicViewElement == value)
                    return;
                // The action list and the element chooser both depend on the mode.
                // ViewModel_PropertyChanged also reacts to this change by clearing every element
                // and action selection.
                OnPropertyChanging(nameof(AvailableUiActions));
                OnPropertyChanging(nameof(ShowElementChooser));
                OnPropertyChanging(nameof(IsDynamicViewElement));
                isDynamicViewElement = value;
                OnPropertyChanged(nameof(AvailableUiActions));
                OnPropertyChanged(nameof(ShowElementChooser));
                OnPropertyChanged(nameof(IsDynamicViewElement));
            }
        }
        
        public string DynamicViewElementName
        {
            get => dynamicViewElementName;
            set
            {
                if (string.Equals(dynamicViewElementName, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(DynamicViewElementName));
                dynamicViewElementName = value;
                OnPropertyChanged(nameof(DynamicViewElementName));
            }
        }

        /// <summary>
        /// In dynamic mode the element is chosen from AvailableDynamicViewElements, so the static
        /// chooser is hidden.
        /// </summary>
        public bool ShowElementChooser => ShowOptions && !IsDynamicViewElement;

        public ObservableCollection<UiActionViewElementDisplay> AvailableDynamicViewElements
        {
            get
            {
                // Regenerated on each read, so each binding refresh gets a new collection that
                // reflects the current container.
                GenerateDynamicOptionDisplay();
                return availableDynamicViewElements;
            }
        }

        /// <summary>
        /// Keeps element nodes that provide UI actions and labels each one with the display name of
        /// its element's inner entity definition, passing true where the static list passes false.
        /// DistinctBy keeps the first entry for each ElementName, so when two nodes yield the same
        /// name, the one earlier in BehaviorAccessElementName order stays.
        /// </summary>
        public void GenerateDynamicOptionDisplay()
        {
            var diagramNodes = AllAvailableElements.OfType<ViewElementDiagramNode>().Where(node => node.IsUiActionProvider).ToList();
            availableDynamicViewElements = diagramNodes.Select(element => new UiActionViewElementDisplay(element.ViewElement.InnerEntityDefinition.DisplayName, element.ViewElement, element.Id, true)).DistinctBy(element => element.ElementName).ToObservable();
        }
        public ObservableCollection<UiActionViewElementDisplay> AvailableStaticViewElements
        {
            get
            {
                // In the "Parent" context no parent view means there is no container to choose
                // from, so the chooser gets null instead of stale entries.
                if (SelectedContext.Equals("Parent") && SelectedParentViewDefinition == null)
                    return null;
                else
                    return availableStaticViewElements;
            }
            set
            {
                OnPropertyChanging(nameof(AvailableStaticViewElements));
                if (object.Equals(AvailableStaticViewElements, value))
                    return;
                availableStaticViewElements = value;
                OnPropertyChanged(nameof(AvailableStaticViewElements));
            }
        }

        /// <summary>
        /// Builds the static choices: first each UI-action-providing node of the current container,
        /// labelled by BehaviorAccessElementName, then up to five page region entries that use the
        /// other constructor and carry no diagram node. Example: if definitions named "Page" and
        /// "Footer" have actions, two region entries follow the node entries.
        /// </summary>
        public void GenerateStaticOptionDisplay()
        {
            var displayElements = AllAvailableElements.OfType<ViewElementDiagramNode>().Where(node => node.IsUiActionProvider).ToList();
            List<UiActionViewElementDisplay> test = displayElements.Select(diagramNode => new UiActionViewElementDisplay(diagramNode.BehaviorAccessElementName,
                diagramNode.ViewElement, diagramNode.Id, false)).ToList();
            
            //  The View Element "DivPage"
            var specialViewElement = SpecialRegionViewElements.FirstOrDefault(element => element.DisplayName == "Page" && element.UiActionsCount > 0);
            // A region is added only when some definition with that display name has at least one
            // UI action. SpecialRegionViewElements is sorted by name and then namespace, so with
            // two "Header" definitions the one with the lower namespace is used.
            if (specialViewElement != null)
                test.Add(new UiActionViewElementDisplay("Page", "DivPage", specialViewElement));

            //  The View Element "PageHeader"
            specialViewElement = SpecialRegionViewElements.FirstOrDefault(element => element.DisplayName == "Header" && element.UiActionsCount > 0);
            if (specialViewElement != null)
                test.Add(new UiActionViewElementDisplay("Header", "PageHeader", specialViewElement));

            //  The View Element "PageContent"
            specialViewElement = SpecialRegionViewElements.FirstOrDefault(element => element.DisplayName == "Content" && element.UiActionsCount > 0);
            if (specialViewElement != null)
                test.Add(new UiActionViewElementDisplay("Content", "PageContent", specialViewElement));

            //  The View Element "PageRegion"
            specialViewElement = SpecialRegionViewElements.FirstOrDefault(element => element.DisplayName == "Region" && element.UiActionsCount > 0);
            if (specialViewElement != null)
                test.Add(new UiActionViewElementDisplay("Region", "PageRegion", specialViewElement));

            //  The View Element "PageFooter"
            specialViewElement = SpecialRegionViewElements.FirstOrDefault(element => element.DisplayName == "Footer" && element.UiActionsCount > 0);
            if(specialViewElement != null)
                test.Add(new UiActionViewElementDisplay("Footer", "PageFooter", specialViewElement));

            //  Assign the display names
            AvailableStaticViewElements = test.ToObservable();
        }

        /// <summary>
        /// Queried afresh on every read, so GenerateStaticOptionDisplay runs this service query
        /// once for each of its five regions. Only definitions that have UI actions and whose
        /// display name is in CategoryValue are kept.
        /// </summary>
        public List<IViewElementDefinition> SpecialRegionViewElements =>
            ViewElementDefinitionService.Current
                .RetrieveDefinitions(DiagramContext.OperatingContext)
                .Where(o => {return o.UiActionsCount > 0 && this.CategoryValue.Contains(o.DisplayName);} )
                .OrderBy(element => element.DisplayName)

                //  Sort by display name first, and then by namespace as a secondary sort
                .ThenBy(element => element.Namespace)
                .ToList();

        /// <summary>
        /// Beyond the notifications here, ViewModel_PropertyChanged reacts to a non-null value by
        /// clearing the chosen action and inputs and by loading the element's library definition.
        /// </summary>
        public  UiActionViewElementDisplay SelectedStaticViewElement
        {
            get => selectedStaticViewElement;
            set
            {
                if (object.Equals(selectedStaticViewElement, value))
                    return;
                OnPropertyChanging(nameof(AvailableUiActions));
                OnPropertyChanging(nameof(IsElementSelected));
                OnPropertyChanging(nameof(ShowFilterBox));
                OnPropertyChanging(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanging(nameof(SelectedStaticViewElement));
                selectedStaticViewElement = value;
                OnPropertyChanged(nameof(AvailableUiActions));
                OnPropertyChanged(nameof(IsElementSelected));
                OnPropertyChanged(nameof(ShowFilterBox));
                OnPropertyChanged(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanged(nameof(SelectedStaticViewElement));
            }
        }

        /// <summary>
        /// ViewModel_PropertyChanged reacts to a non-null value by clearing the chosen action and
        /// its inputs. UpdateNode reads this element's definition Id and Id while
        /// IsDynamicViewElement is true.
        /// </summary>
        public UiActionViewElementDisplay SelectedDynamicViewElement
        {
            get => selectedDynamicViewElement;
            set
            {
                if (Equals(selectedDynamicViewElement, value))
                    return;
                OnPropertyChanging(nameof(AvailableUiActions));
                OnPropertyChanging(nameof(IsElementSelected));
                OnPropertyChanging(nameof(ShowFilterBox));
                OnPropertyChanging(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanging(nameof(SelectedDynamicViewElement));
                selectedDynamicViewElement = value;
                OnPropertyChanged(nameof(AvailableUiActions));
                OnPropertyChanged(nameof(IsElementSelected));
                OnPropertyChanged(nameof(ShowFilterBox));
                OnPropertyChanged(nameof(ShowTargetElementIdSuffixEntry));
                OnPropertyChanged(nameof(SelectedDynamicViewElement));
            }
        }

        /// <summary>
        /// Same condition as ShowFilterBox: options are enabled and an element of either kind is
        /// selected.
        /// </summary>
        public bool ShowTargetElementIdSuffixEntry => ShowOptions && IsElementSelected;

        public bool InAddMode
        {
            get => inAddMode;
            set
            {
                if (inAddMode == value)
                    return;
                OnPropertyChanging(nameof(InAddOrEditMode));
                OnPropertyChanging(nameof(InAddMode));
                inAddMode = value;
                OnPropertyChanged(nameof(InAddOrEditMode));
                OnPropertyChanged(nameof(InAddMode));
                // The add, edit and delete commands all test the two mode flags, so their enabled
                // state is refreshed here. This requires ConfigureCommands to have created the
                // commands before the flag is set.
                AddUiParameterCommand.RaiseCanExecuteChanged();
                EditUiParameterCommand.RaiseCanExecuteChanged();
                DeleteTargetElementCommand.RaiseCanExecuteChanged();
            }
        }

        public bool InEditMode
        {
            get => inEditMode;
            set
            {
                if (inEditMode == value)
                    return;
                OnPropertyChanging(nameof(InAddOrEditMode));
                OnPropertyChanging(nameof(InEditMode));
                inEditMode = value;
                OnPropertyChanged(nameof(InAddOrEditMode));
                OnPropertyChanged(nameof(InEditMode));
                // Refreshes the same three commands as InAddMode, so only one builder entry can be
                // added or edited at a time.
                AddUiParameterCommand.RaiseCanExecuteChanged();
                EditUiParameterCommand.RaiseCanExecuteChanged();
                DeleteTargetElementCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Default from the constructor: assign InAddMode. The command handlers have already set
        /// the flag before calling it, so the default hits the equality guard and does nothing. A
        /// replacement can react to the mode change instead.
        /// </summary>
        public Action<bool> ToggleAddModeAction
        {
            get => toggleAddModeAction;
            set
            {
                OnPropertyChanging(nameof(ToggleAddModeAction));
                if (Equals(ToggleAddModeAction, value))
                    return;
                toggleAddModeAction = value;
                OnPropertyChanged(nameof(ToggleAddModeAction));
            }
        }

        public Action<bool> ToggleEditModeAction
        {
            get => toggleEditModeAction;
            set
            {
                OnPropertyChanging(nameof(ToggleEditModeAction));
                if (Equals(ToggleEditModeAction, value))
                    return;
                toggleEditModeAction = value;
                OnPropertyChanged(nameof(ToggleEditModeAction));
            }
        }

        public Action OnPropertyChangedAction
        {
            get => onPropertyChangedAction;
            set
            {
                if (Equals(onPropertyChangedAction, value))
                    return;
                OnPropertyChanging(nameof(OnPropertyChangedAction));
                onPropertyChangedAction = value;
                OnPropertyChanged(nameof(OnPropertyChangedAction));
            }
        }

        /// <summary>
        /// The getter returns SourceNode, while the setter compares against its own field. Example:
        /// assigning the same node twice runs initialization only once, because the second call
        /// returns at the guard. A non-null node is pushed into SourceNode before
        /// InitializeNodeEditorViewModel reads it.
        /// </summary>
        public UiActionNode UiActionNode
        {
            get => SourceNode;
            set
            {
                if (object.Equals(uiActionNode, value))
                    return;
                OnPropertyChanging(nameof(UiActionNode));
                uiActionNode = value;
                OnPropertyChanged(nameof(UiActionNode));
                SourceNode = uiActionNode;
                if (uiActionNode != null)
                    InitializeNodeEditorViewModel();
            }
        }



        /// <summary>
        /// Each variable collection is rebuilt from AvailableVariables on every read. This one
        /// keeps list-typed view element variables, and ViewElementVariables keeps the single ones.
        /// </summary>
        public IVariableDefinitionCollection ViewElementListVariables => new VariableDefinitionCollection(
            AvailableVariables.Where(x => (x.DataType.IsViewElement() && x.DataType.IsList())));

        public IVariableDefinitionCollection ViewElementVariables => new VariableDefinitionCollection(
            AvailableVariables.Where(x => (x.DataType.IsViewElement() && !x.DataType.IsList())));

        /// <summary>
        /// Any variable whose type is not a list.
        /// </summary>
        public IVariableDefinitionCollection ValueVariables => new VariableDefinitionCollection(
            AvailableVariables.Where(x => !x.DataType.IsList()));

        /// <summary>
        /// FileVariables and DynamicUiParameterListVariables apply the same filter: every
        /// list-typed variable.
        /// </summary>
        public IVariableDefinitionCollection FileVariables => new VariableDefinitionCollection(
            AvailableVariables.Where(variableDefinition => variableDefinition.DataType.IsList()));

        public IVariableDefinitionCollection
            DynamicUiParameterListVariables => new VariableDefinitionCollection(
            AvailableVariables.Where(variableDefinition => variableDefinition.DataType.IsList()));

        public IVariableDefinitionCollection EntityVariables => new VariableDefinitionCollection(
            AvailableVariables.Where(x => x.DataType.IsEntity()));

        /// <summary>
        /// Deferred OrderBy: each enumeration resolves CurrentViewElementContainer again and
        /// re-sorts its diagram nodes by BehaviorAccessElementName.
        /// </summary>
        public IEnumerable<ViewDiagramNode> AllAvailableElements =>
            CurrentViewElementContainer.RetrieveAllDiagramNodes().OrderBy(element => element.BehaviorAccessElementName);

        /// <summary>
        /// A materialized snapshot of all nodes of the current container, used as the target
        /// choices for builder entries.
        /// </summary>
        public List<ViewDiagramNode> AvailableParameterElements => AllAvailableElements.ToList();

        public bool InAddOrEditMode => InAddMode || InEditMode;

        /// <summary>
        /// Each Has*Input flag and its label and description are set by ReloadUiActionContent when
        /// the selected action defines that input with a non-empty label. ClearUiActionContent
        /// resets them to false and null.
        /// </summary>
        public bool HasViewElementListInput
        {
            get => hasViewElementListInput;
            set
            {
                if (hasViewElementListInput == value)
                    return;
                OnPropertyChanging(nameof(HasViewElementListInput));
                hasViewElementListInput = value;
                OnPropertyChanged(nameof(HasViewElementListInput));
            }
        }

        public string ViewElementListLabel
        {
            get => viewElementListLabel;
            set
            {
                if (string.Equals(viewElementListLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ViewElementListLabel));
                viewElementListLabel = value;
                OnPropertyChanged(nameof(ViewElementListLabel));
            }
        }

        public string ViewElementListDescription
        {
            get => viewElementListDescription;
            set
            {
                if (string.Equals(viewElementListDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ViewElementListDescription));
                viewElementListDescription = value;
                OnPropertyChanged(nameof(ViewElementListDescription));
            }
        }

        /// <summary>
        /// The expression texts are kept as text while editing. UpdateNode parses them against the
        /// diagram context, and InitializeNodeEditorViewModel restores them from the node's
        /// expressions with Convert.ToString.
        /// </summary>
        public string ViewElementListExpressionText
        {
            get => viewElementListExpressionText;
            set
            {
                if (string.Equals(viewElementListExpressionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ViewElementListExpressionText));
                viewElementListExpressionText = value;
                OnPropertyChanged(nameof(ViewElementListExpressionText));
            }
        }

        public bool HasViewElementInput
        {
            get => hasViewElementInput;
            set
            {
                if (hasViewElementInput == value)
                    return;
                OnPropertyChanging(nameof(HasViewElementInput));
                hasViewElementInput = value;
                OnPropertyChanged(nameof(HasViewElementInput));
            }
        }

        public string ViewElementLabel
        {
            get => viewElementLabel;
            set
            {
                if (string.Equals(viewElementLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ViewElementLabel));
                viewElementLabel = value;
                OnPropertyChanged(nameof(ViewElementLabel));
            }
        }

        public string ViewElementDescription
        {
            get => viewElementDescription;
            set
            {
                if (string.Equals(viewElementDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ViewElementDescription));
                viewElementDescription = value;
                OnPropertyChanged(nameof(ViewElementDescription));
            }
        }

        public string ViewElementExpressionText
        {
            get => viewElementExpressionText;
            set
            {
                if (string.Equals(viewElementExpressionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ViewElementExpressionText));
                viewElementExpressionText = value;
                OnPropertyChanged(nameof(ViewElementExpressionText));
            }
        }

        public bool HasElementNameListInput
        {
            get => hasElementNameListInput;
            set
            {
                if (hasElementNameListInput == value)
                    return;
                OnPropertyChanging(nameof(HasElementNameListInput));
                hasElementNameListInput = value;
                OnPropertyChanged(nameof(HasElementNameListInput));
            }
        }

        public string ElementNameListLabel
        {
            get => elementNameListLabel;
            set
            {
                if (string.Equals(elementNameListLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ElementNameListLabel));
                elementNameListLabel = value;
                OnPropertyChanged(nameof(ElementNameListLabel));
            }
        }

        public string ElementNameListDescription
        {
            get => elementNameListDescription;
            set
            {
                if (string.Equals(elementNameListDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ElementNameListDescription));
                elementNameListDescription = value;
                OnPropertyChanged(nameof(ElementNameListDescription));
            }
        }

        public bool HasValueInput
        {
            get => hasValueInput;
            set
            {
                if (hasValueInput == value)
                    return;
                OnPropertyChanging(nameof(HasValueInput));
                hasValueInput = value;
                OnPropertyChanged(nameof(HasValueInput));
            }
        }

        public string ValueLabel
        {
            get => valueLabel;
            set
            {
                if (string.Equals(valueLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ValueLabel));
                valueLabel = value;
                OnPropertyChanged(nameof(ValueLabel));
            }
        }

        public string ValueDescription
        {
            get => valueDescription;
            set
            {
                if (string.Equals(valueDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ValueDescription));
                valueDescription = value;
                OnPropertyChanged(nameof(ValueDescription));
            }
        }

        public string ValueExpressionText
        {
            get => valueExpressionText;
            set
            {
                if (string.Equals(valueExpressionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(ValueExpressionText));
                valueExpressionText = value;
                OnPropertyChanged(nameof(ValueExpressionText));
            }
        }

        public bool HasFileInput
        {
            get => hasFileInput;
            set
            {
                if (hasFileInput == value)
                    return;
                OnPropertyChanging(nameof(HasFileInput));
                hasFileInput = value;
                OnPropertyChanged(nameof(HasFileInput));
            }
        }

        public string FileLabel
        {
            get => fileLabel;
            set
            {
                if (string.Equals(fileLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(FileLabel));
                fileLabel = value;
                OnPropertyChanged(nameof(FileLabel));
            }
        }

        public string FileDescription
        {
            get => fileDescription;
            set
            {
                if (string.Equals(fileDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(FileDescription));
                fileDescription = value;
                OnPropertyChanged(nameof(FileDescription));
            }
        }

        public string FileExpressionText
        {
            get => fileExpressionText;
            set
            {
                if (string.Equals(fileExpressionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(FileExpressionText));
                fileExpressionText = value;
                OnPropertyChanged(nameof(FileExpressionText));
            }
        }

        public bool HasFilesInput
        {
            get => hasFilesInput;
            set
            {
                if (hasFilesInput == value)
                    return;
                OnPropertyChanging(nameof(HasFilesInput));
                hasFilesInput = value;
                OnPropertyChanged(nameof(HasFilesInput));
            }
        }

        public string FilesLabel
        {
            get => filesLabel;
            set
            {
                if (string.Equals(filesLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(FilesLabel));
                filesLabel = value;
                OnPropertyChanged(nameof(FilesLabel));
            }
        }

        public string FilesDescription
        {
            get => filesDescription;
            set
            {
                if (string.Equals(filesDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(FilesDescription));
                filesDescription = value;
                OnPropertyChanged(nameof(FilesDescription));
            }
        }

        public string FilesExpressionText
        {
            get => filesExpressionText;
            set
            {
                if (string.Equals(filesExpressionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(FilesExpressionText));
                filesExpressionText = value;
                OnPropertyChanged(nameof(FilesExpressionText));
            }
        }

        /// <summary>
        /// True means the dynamic parameter list is entered as one expression. False together with
        /// a builder-list action shows the entry-by-entry builder, so ShowUiParametersBuilder is
        /// re-announced.
        /// </summary>
        public bool HasDynamicUiParameterListInput
        {
            get => hasDynamicUiParameterListInput;
            set
            {
                if (hasDynamicUiParameterListInput == value)
                    return;
                OnPropertyChanging(nameof(ShowUiParametersBuilder));
                OnPropertyChanging(nameof(HasDynamicUiParameterListInput));
                hasDynamicUiParameterListInput = value;
                OnPropertyChanged(nameof(ShowUiParametersBuilder));
                OnPropertyChanged(nameof(HasDynamicUiParameterListInput));
            }
        }

        public bool HasBehaviorUiParameterListInput
        {
            get => hasBehaviorUiParameterListInput;
            set
            {
                if (hasBehaviorUiParameterListInput == value)
                    return;
                OnPropertyChanging(nameof(HasBehaviorUiParameterListInput));
                hasBehaviorUiParameterListInput = value;
                OnPropertyChanged(nameof(HasBehaviorUiParameterListInput));
            }
        }

        public ObservableCollection<IViewElementContainerDefinition> AvailableBehaviorViewElementContainerDefinitions
        {
            get
            {
                // Filled lazily with the view definitions followed by the view element pack
                // definitions. Because the check is null-or-empty, an empty result from both
                // services is queried again on every read.
                if (availableBehaviorViewElementContainerDefinitions.IsNullOrEmpty())
                {
                    availableBehaviorViewElementContainerDefinitions = new ObservableCollection<IViewElementContainerDefinition>();
                    availableBehaviorViewElementContainerDefinitions.AddRange(
                        ViewDefinitionService.Current.RetrieveDefinitions(OperatingContext));
                    availableBehaviorViewElementContainerDefinitions.AddRange(
                        ViewElementPackDefinitionService.Current.RetrieveDefinitions(OperatingContext));
                }

                return availableBehaviorViewElementContainerDefinitions;
            }
        }

        public IViewElementContainerDefinition SelectedBehaviorViewElementContainer
        {
            get => selectedBehaviorViewElementContainer;
            set
            {
                if (Equals(selectedBehaviorViewElementContainer, value))
                    return;
                // The process property list belongs to the container, so it is re-announced here,
                // and the old property is dropped in the last step.
                OnPropertyChanging(nameof(BehaviorProcessProperties));
                OnPropertyChanging(nameof(SelectedBehaviorViewElementContainer));
                selectedBehaviorViewElementContainer = value;
                OnPropertyChanged(nameof(BehaviorProcessProperties));
                OnPropertyChanged(nameof(SelectedBehaviorViewElementContainer));
                // Clearing the property also rebuilds BehaviorParameters as an empty list.
                // InitializeNodeEditorViewModel therefore writes the backing fields directly, so
                // the stored property and parameters survive.
                BehaviorProcessProperty = null;
            }
        }

        public ObservableCollection<ProcessEntityDefinitionProperty> BehaviorProcessProperties
        {
            get
            {
                if (SelectedBehaviorViewElementContainer != null)
                {
                    // Keeps only properties whose process is classified as View or ViewElement
                    // (either flag), sorted by name. Each read builds a new collection. The result
                    // is null when no container is chosen.
                    return SelectedBehaviorViewElementContainer.ProcessProperties
                        .Where(property => property.ProcessDefinition.Classification.HasAnyFlag(
                            ProcessClassificationType.View, ProcessClassificationType.ViewElement))
                        .OrderBy(processProperty => processProperty.Name)
                        .ToObservable();
                }

                return null;
            }
        }

        public ProcessEntityDefinitionProperty BehaviorProcessProperty
        {
            get => behaviorProcessProperty;
            set
            {
                if (Equals(behaviorProcessProperty, value))
                    return;
                OnPropertyChanging(nameof(BehaviorProcessProperty));
                behaviorProcessProperty = value;
                OnPropertyChanged(nameof(BehaviorProcessProperty));
                // Rebuilds the parameter rows for the new process with no initial values, so
                // values typed for the previous process are discarded.
                UpdateBehaviorParameters(null);
            }
        }

        public string BehaviorEvent
        {
            get => behaviorEvent;
            set
            {
                if (string.Equals(behaviorEvent, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(BehaviorEvent));
                behaviorEvent = value;
                OnPropertyChanged(nameof(BehaviorEvent));
            }
        }

        public IEnumerable<VariableAssignmentData> BehaviorParameters
        {
            get => behaviorParameters;
            private set
            {
                // Compares references, so every new list from UpdateBehaviorParameters raises
                // notifications even when the content is equal.
                if (ReferenceEquals(BehaviorParameters, value))
                    return;
                OnPropertyChanging(nameof(AreBehaviorParametersAvailable));
                OnPropertyChanging(nameof(BehaviorParameters));
                behaviorParameters = value;
                OnPropertyChanged(nameof(BehaviorParameters));
                OnPropertyChanged(nameof(AreBehaviorParametersAvailable));
            }
        }

        /// <summary>
        /// An empty list and null both count as unavailable.
        /// </summary>
        public bool AreBehaviorParametersAvailable => !BehaviorParameters.IsNullOrEmpty();

        /// <summary>
        /// Example: an action whose dynamic input is a builder list, with
        /// HasDynamicUiParameterListInput false, gives true. A null action or a plain expression
        /// input gives false.
        /// </summary>
        public bool ShowUiParametersBuilder =>
            SelectedUiAction != null && SelectedUiAction.DynamicUiParameterListInput != null &&
            SelectedUiAction.DynamicUiParameterListInput.IsUiParameterBuilderList && !HasDynamicUiParameterListInput;

        public ObservableCollection<UiParameterEntry> DynamicUiParameterBuilderCollection
        {
            get => dynamicUiParameterBuilderCollection;
            set
            {
                OnPropertyChanging(nameof(DynamicUiParameterBuilderCollection));
                if (Equals(DynamicUiParameterBuilderCollection, value))
                    return;
                dynamicUiParameterBuilderCollection = value;
                OnPropertyChanged(nameof(DynamicUiParameterBuilderCollection));
            }
        }

        /// <summary>
        /// The builder entry being edited. PerformEdit writes the scratch element and value back
        /// into this same object.
        /// </summary>
        public UiParameterEntry CurrentUiParameterBuilderEntry
        {
            get => currentUiParameterBuilderEntry;
            set
            {
                if (Equals(currentUiParameterBuilderEntry, value))
                    return;
                OnPropertyChanging(nameof(CurrentUiParameterBuilderEntry));
                currentUiParameterBuilderEntry = value;
                OnPropertyChanged(nameof(CurrentUiParameterBuilderEntry));
            }
        }

        public ViewDiagramNode CurrentUiParameterBuilderElement
        {
            get => currentUiParameterBuilderElement;
            set
            {
                if (Equals(currentUiParameterBuilderElement, value))
                    return;
                OnPropertyChanging(nameof(CurrentUiParameterBuilderElement));
                currentUiParameterBuilderElement = value;
                OnPropertyChanged(nameof(CurrentUiParameterBuilderElement));
                // Lets the add command re-query its CanExecute after the scratch target changes.
                AddUiParameterCommand.RaiseCanExecuteChanged();
            }
        }

        public string CurrentUiParameterBuilderValue
        {
            get => currentUiParameterBuilderValue;
            set
            {
                if (string.Equals(currentUiParameterBuilderValue, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(CurrentUiParameterBuilderValue));
                currentUiParameterBuilderValue = value;
                OnPropertyChanged(nameof(CurrentUiParameterBuilderValue));
                AddUiParameterCommand.RaiseCanExecuteChanged();
            }
        }

        public string DynamicUiParameterListLabel
        {
            get => dynamicUiParameterListLabel;
            set
            {
                if (string.Equals(dynamicUiParameterListLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(DynamicUiParameterListLabel));
                dynamicUiParameterListLabel = value;
                OnPropertyChanged(nameof(DynamicUiParameterListLabel));
            }
        }

        public string DynamicUiParameterListAdditionalLabel
        {
            get => dynamicUiParameterListAdditionalLabel;
            set
            {
                if (string.Equals(dynamicUiParameterListAdditionalLabel, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(DynamicUiParameterListAdditionalLabel));
                dynamicUiParameterListAdditionalLabel = value;
                OnPropertyChanged(nameof(DynamicUiParameterListAdditionalLabel));
            }
        }

        public string DynamicUiParameterListDescription
        {
            get => dynamicUiParameterListDescription;
            set
            {
                if (string.Equals(dynamicUiParameterListDescription, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(DynamicUiParameterListDescription));
                dynamicUiParameterListDescription = value;
                OnPropertyChanged(nameof(DynamicUiParameterListDescription));
            }
        }

        public string DynamicUiParameterListExpressionText
        {
            get => dynamicUiParameterListExpressionText;
            set
            {
                if (string.Equals(dynamicUiParameterListExpressionText, value, StringComparison.Ordinal))
                    return;
                OnPropertyChanging(nameof(DynamicUiParameterListExpressionText));
                dynamicUiParameterListExpressionText = value;
                OnPropertyChanged(nameof(DynamicUiParameterListExpressionText));
            }
        }

        public bool HasStaticUiParameterListInput
        {
            get => hasStaticUiParameterListInput;
            set
            {
                if (hasStaticUiParameterListInput == value)
                    return;
                OnPropertyChanging(nameof(HasStaticUiParameterListInput));
                hasStaticUiParameterListInput = value;
                OnPropertyChanged(nameof(HasStaticUiParameterListInput));
            }
        }

        #endregion Public Properties

        /// <summary>
        /// Initializes a new instance of the <seealso cref="UiActionNodeEditorViewModel"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        public UiActionNodeEditorViewModel(IUiActionNodeEditorView view) : base(view)
        {
            // Default toggles only assign the mode flags. The ViewModel_PropertyChanged
            // subscription is added below, after the dictionary and collections it relies on
            // exist.
            this.ToggleAddModeAction = (b) => { InAddMode = b; };
            this.ToggleEditModeAction = b => { InEditMode = b; };

            //  Initialize an observable collection
            this.elementNameListElements = new ObservableCollection<ViewDiagramNode>();

            //  Initialize the collection of key-valued pairs that define the ui action parameters associated with a particular ui action or process event and it's target; if any
            this.StaticUiActionUiParameters = new Dictionary<string, UiActionNodeStaticUiParameterFieldNameExpression>();

            //  Set the value for the list of special view container elements
            CategoryValue = new List<string> { "Page", "Header", "Content", "Region", "Footer" };

            //  Initialize the dynamic UiParameter builder collection
            DynamicUiParameterBuilderCollection = new ObservableCollection<UiParameterEntry>();

            //  Add listeners for changes to instance
            AutoCleanupAction(
                //  Listen for changes in any of the properties in this instance
                () => PropertyChanged += ViewModel_PropertyChanged,
                () => PropertyChanged -= ViewModel_PropertyChanged
                );
            // AutoCleanupAction receives both the subscribe and the unsubscribe step. Adding or
            // removing entries in either collection then marks the editor dirty through
            // OnNodeEditorCollectionChanged.
            AutoCleanupAction(() => this.SelectedElementNameListElements.CollectionChanged += OnNodeEditorCollectionChanged, () => this.SelectedElementNameListElements.CollectionChanged -= OnNodeEditorCollectionChanged);
            AutoCleanupAction(() => this.DynamicUiParameterBuilderCollection.CollectionChanged += OnNodeEditorCollectionChanged, () => this.DynamicUiParameterBuilderCollection.CollectionChanged -= OnNodeEditorCollectionChanged);
        }

        /// <summary>
        /// A pending add or edit is cancelled on its own and the base discard is skipped. Example:
        /// cancelling while a builder entry is being added drops only that entry's scratch values.
        /// </summary>
        public override void DiscardChanges()
        {
            if (InAddMode)
            {
                CancelAdd();
                InAddMode = false;
                return;
            }

            if (InEditMode)
            {
                CancelEdit();
                InEditMode = false;
                return;
            }

            base.DiscardChanges();
        }

        /// <summary>
        /// A pending add or edit is completed on its own and the base commit is skipped. The base
        /// commit runs only when neither mode is active.
        /// </summary>
        public override void CommitChanges()
        {
            if (InAddMode)
            {
                PerformAdd();
                InAddMode = false;
                return;
            }

            if (InEditMode)
            {
                PerformEdit();
                InEditMode = false;
                return;
            }

            base.CommitChanges();
        }

        /// <summary>
        /// An element name list entry takes priority. Otherwise a builder entry is added only when
        /// both a target node and non-empty value text exist. Example: a target without a value
        /// adds nothing, yet the scratch fields are still reset and add mode ends.
        /// </summary>
        public void PerformAdd()
        {
            if (ElementNameListViewElementToAdd != null)
            {
                // Raises an Add event on the collection, which marks the editor dirty.
                SelectedElementNameListElements.Add(ElementNameListViewElementToAdd);
                ElementNameListViewElementToAdd = null;
            }
            else if (CurrentUiParameterBuilderElement != null && CurrentUiParameterBuilderValue.IsNotEmpty())
            {
                DynamicUiParameterBuilderCollection.Add(new UiParameterEntry()
                {
                    TargetViewDiagramNode = CurrentUiParameterBuilderElement,
                    ValueExpressionText = CurrentUiParameterBuilderValue
                });
            }

            //  Reset our current editing targetElement
            CurrentUiParameterBuilderElement = null;
            // Resetting the scratch fields raises their notifications, and
            // ViewModel_PropertyChanged marks the editor dirty for them.
            CurrentUiParameterBuilderValue = null;
            InAddMode = false;
        }

        public void CancelAdd()
        {
            ElementNameListViewElementToAdd = null;

            CurrentUiParameterBuilderElement = null;
            CurrentUiParameterBuilderValue = null;
            InAddMode = false;
        }

        private void AddUiParameterCommand_Executed()
        {
            // Setting the flag first disables the add, edit and delete commands while the entry is
            // pending.
            InAddMode = true;
            ToggleAddModeAction(InAddMode);
        }

        private bool AddUiParameterCommand_CanExecute()
        {
            return !InAddMode && !InEditMode;
        }

        private bool DeleteUiParameterCommand_CanExecute(UiParameterEntry _)
        {
            return !InAddMode && !InEditMode;
        }

        private void DeleteUiParameterCommand_Executed(UiParameterEntry _)
        {
            // Removes by equality. An entry not in the collection leaves it unchanged and raises
            // no event.
            DynamicUiParameterBuilderCollection.Remove(_);
        }

        private bool EditUiParameterCommand_CanExecute(UiParameterEntry _)
        {
            return !InAddMode && !InEditMode;
        }

        /// <summary>
        /// Entering edit mode disables the other builder commands. The entry's current target and
        /// value are then copied into the scratch fields, so the entry itself changes only if
        /// PerformEdit runs.
        /// </summary>
        private void EditUiParameterCommand_Executed(UiParameterEntry _)
        {
            InEditMode = true;

            CurrentUiParameterBuilderEntry = _;

            CurrentUiParameterBuilderElement = _.TargetViewDiagramNode;
            CurrentUiParameterBuilderValue = _.ValueExpressionText;

            ToggleEditModeAction(InEditMode);
        }

        public void PerformEdit()
        {
            // Changing an existing entry's properties raises no collection event. Dirty state
            // comes from the scratch field changes that ViewModel_PropertyChanged watches. An
            // empty value or a null target leaves the entry as it was.
            if (CurrentUiParameterBuilderElement != null && CurrentUiParameterBuilderValue.IsNotEmpty() &&
                CurrentUiParameterBuilderEntry != null)
            {
                CurrentUiParameterBuilderEntry.TargetViewDiagramNode = CurrentUiParameterBuilderElement;
                CurrentUiParameterBuilderEntry.ValueExpressionText = CurrentUiParameterBuilderValue;
            }

            CurrentUiParameterBuilderEntry = null;

            //  Reset our current editing targetElement
            CurrentUiParameterBuilderElement = null;
            CurrentUiParameterBuilderValue = null;
            InEditMode = false;
        }

        public void CancelEdit()
        {
            CurrentUiParameterBuilderEntry = null;

            CurrentUiParameterBuilderElement = null;
            CurrentUiParameterBuilderValue = null;
            InEditMode = false;
        }

        /// <summary>
        /// Order matters here: each selection setter clears what depends on it, so the context,
        /// mode, parent view, element and action are restored first, and the texts, lists and
        /// behavior settings after them.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {
            this.Title = "Ui Action";
            // Setting the context runs ClearNodeEditorSettings. A null stored context falls back
            // to "Current".
            SelectedContext = SourceNode.Context ?? "Current";
            IsDynamicViewElement = SourceNode.IsDynamicViewElement;
            // ShowOptions has no setter, so the field is written and the notification raised by
            // hand.
            this.showOptions = true;
            this.OnPropertyChanged(nameof(ShowOptions));

            // Set the selected parent view definition
            if (SourceNode.ParentContextViewDefinitionId != null)
                SelectedParentViewDefinition =
                    ViewDefinitionService.Current.FindById(SourceNode.ParentContextViewDefinitionId);

            //  Generate the values for the binding relevant to the selected context so we can programmatically assign the values
            ToggleViewUiBindings(true);
            // Restores the stored element selection before this line; the suffix text comes from
            // the stored expression.
            SelectedViewElementIdSuffixText = System.Convert.ToString(SourceNode.SelectedViewElementIdSuffixExpression);
            // The action is matched by Instruction. Selecting it reloads the inputs, which nulls
            // every expression text, so the texts are restored only after this.
            if (SelectedStaticViewElement != null || SelectedDynamicViewElement != null)
                SelectedUiAction = AvailableUiActions.FirstOrDefault(element => element.Instruction == SourceNode.Instruction);

            ViewElementExpressionText = System.Convert.ToString(SourceNode.ViewElementExpression);
            ViewElementListExpressionText = System.Convert.ToString(SourceNode.ViewElementsExpression);
            DynamicUiParameterListExpressionText =
                System.Convert.ToString(SourceNode.DynamicUiParametersExpression);

            // Each stored entry is linked back to a node by TargetElementId. If no node in the
            // current container has that Id, the target stays null, and UpdateNode later drops the
            // entry.
            if (SourceNode.DynamicUiParametersBuilderCollection.IsNotEmpty())
            {
                foreach (var uiParameter in SourceNode.DynamicUiParametersBuilderCollection)
                {
                    DynamicUiParameterBuilderCollection.Add(new UiParameterEntry()
                    {
                        TargetViewDiagramNode = AllAvailableElements.FirstOrDefault(node =>
                            node.Id == uiParameter.TargetElementId),
                        ValueExpressionText = System.Convert.ToString(uiParameter.ValueExpression)
                    });
                }
            }

            if (SourceNode.StaticUiParameters != null && SourceNode.StaticUiParameters.Count > 0)
            {
                // Replaces the fresh entries that ReloadUiActionContent built for the action with
                // clones of the stored ones. The clones are then subscribed so their changes mark
                // the editor dirty.
                StaticUiActionUiParameters = SourceNode.StaticUiParameters.ToDictionary(
                    entry => entry.Key,
                    entry => (UiActionNodeStaticUiParameterFieldNameExpression)entry.Value.Clone());
                SubscribeToStaticUiActionUiParameterChanges();
            }

            ValueExpressionText = System.Convert.ToString(SourceNode.ValueExpression);
            FileExpressionText = System.Convert.ToString(SourceNode.FileExpression);
            FilesExpressionText = System.Convert.ToString(SourceNode.FilesExpression);
            // Written to the fields to bypass setters that would reset the property and its
            // parameters. The BehaviorEvent assignment overrides the event type copied from the
            // action.
            selectedBehaviorViewElementContainer = SourceNode.BehaviorViewElementContainer;
            behaviorProcessProperty = SourceNode.BehaviorProcessProperty;
            BehaviorEvent = SourceNode.BehaviorProcessEvent;
            // Builds one row per writable input variable, filled with the stored values matched by
            // member name.
            UpdateBehaviorParameters(SourceNode.BehaviorParameters);
            if (SourceNode.ElementNameListIds != null)
            {
                // Selected in the container's BehaviorAccessElementName order, not in stored
                // order. Ids that match no node are skipped.
                SelectedElementNameListElements.AddRange(AllAvailableElements.Where(node =>
                    SourceNode.ElementNameListIds.Contains(node.Id)));
            }

        }

        protected override void UpdateNode()
        {
            // Mirror of InitializeNodeEditorViewModel: every editor property is written back onto
            // the node, and expression texts are parsed against the diagram context.
            SourceNode.Context = SelectedContext ?? "Current";

            // Set the selected parent view definition
            SourceNode.ParentContextViewDefinitionId =
                SelectedContext == "Parent" ? SelectedParentViewDefinition.IfNotNull(view => view.Id) : null;

            // Set the selected parent view element
            SourceNode.SelectedStaticViewElementId =
                SelectedStaticViewElement == null ? null : SelectedStaticViewElement.ViewElementDefinition.Id;
            // Set the selected diagram node id
            SourceNode.SelectedStaticViewElementDiagramNodeId =
                SelectedStaticViewElement == null ? null : SelectedStaticViewElement.Id;

            //  Set the diagram node id of our dynamic view element
            SourceNode.SelectedDynamicViewElementName = IsDynamicViewElement ? DynamicViewElementName : null;

            //  Set the value of whether we're using a dynamic view element or not
            SourceNode.IsDynamicViewElement = IsDynamicViewElement;

            //  Set the dynamic view element and it's Id
            SourceNode.SelectedDynamicViewElementId = IsDynamicViewElement
                ? SelectedDynamicViewElement.ViewElementDefinition.Id
                : null;
            // In dynamic mode a dynamic element has to be selected; both its definition Id and its
            // Id are read here.
            SourceNode.SelectedDynamicElementId = IsDynamicViewElement ? SelectedDynamicViewElement.Id : null;

            SourceNode.SelectedViewElementIdSuffixExpression = DiagramContext.ParseExpression(
                SelectedViewElementIdSuffixText);
            // Relies on a selected action, which CanExecuteOkCommand requires.
            SourceNode.Instruction = SelectedUiAction.Instruction;
            SourceNode.PrePostProcessorTag = SelectedUiAction.PrePostProcessorTag;
            SourceNode.ViewElementExpression = DiagramContext.ParseExpression(ViewElementExpressionText);
            SourceNode.ViewElementsExpression = DiagramContext.ParseExpression(ViewElementListExpressionText);

            SourceNode.ElementNameListIds =
                SelectedElementNameListElements.Select(element => element.Id).ToList();

            SourceNode.ValueExpression = DiagramContext.ParseExpression(ValueExpressionText);
            // The file inputs are parsed through ExpressionParser with AvailableVariables, instead
            // of the diagram context used for the other expressions.
            SourceNode.FileExpression = ExpressionParser.Current.Parse(FileExpressionText, AvailableVariables, DiagramContext.OperatingContext);
            SourceNode.FilesExpression = ExpressionParser.Current.Parse(FilesExpressionText, AvailableVariables, DiagramContext.OperatingContext);
            SourceNode.BehaviorViewElementContainer = SelectedBehaviorViewElementContainer;
            SourceNode.BehaviorProcessProperty = BehaviorProcessProperty;
            SourceNode.BehaviorProcessEvent = BehaviorEvent;
            SourceNode.BehaviorParameters = BuildBehaviorParameters(BehaviorParameters);
            SourceNode.DynamicUiParametersExpression =
                DiagramContext.ParseExpression(DynamicUiParameterListExpressionText);

            //  Perform a label-specific conversion for the bindable expressions
            FixExpressionsOnNodeChange();
            // The static entries were converted into parsed expressions just above, so the
            // dictionary handed to the node carries its parsed values.
            SourceNode.StaticUiParameters = StaticUiActionUiParameters;

            //  Assign the dynamic builder collection
            SourceNode.DynamicUiParametersBuilderCollection = new List<UiActionNodeElementExpression>();
            // The list is rebuilt from scratch. Example: of three entries, one with empty value
            // text and one with a null target, only the third is stored.
            foreach (var uiParameter in DynamicUiParameterBuilderCollection)
            {
                if (uiParameter.ValueExpressionText.IsNotEmpty() && uiParameter.TargetViewDiagramNode != null)
                {
                    SourceNode.DynamicUiParametersBuilderCollection.Add(new UiActionNodeElementExpression
                    {
                        TargetElementId = uiParameter.TargetViewDiagramNode.IfNotNull(node => node.Id),
                        ValueExpression =
                            DiagramContext.ParseExpression(uiParameter.ValueExpressionText)
                    });
                }
            }
        }

        /// <summary>
        /// The mode flags and builder fields call RaiseCanExecuteChanged on these commands, so they
        /// must exist before those properties are set.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            this.AddElementNameListElementCommand = new DelegateCommand(AddElementNameListElementCommand_Executed);
            this.DeleteElementNameListElementCommand =
                new DelegateCommand<ViewDiagramNode>(DeleteElementNameListElementCommand_Executed, DeleteElementNameListCommand_CanExecute);
            this.AddUiParameterCommand =
                new DelegateCommand(AddUiParameterCommand_Executed, AddUiParameterCommand_CanExecute);
            this.EditUiParameterCommand =
                new DelegateCommand<UiParameterEntry>(EditUiParameterCommand_Executed, EditUiParameterCommand_CanExecute);
            this.DeleteTargetElementCommand =
                new DelegateCommand<UiParameterEntry>(DeleteUiParameterCommand_Executed, DeleteUiParameterCommand_CanExecute);
        }

        protected override bool CanExecuteOkCommand()
        {
            // Both an element of either kind and a UI action have to be chosen before the node can
            // be saved.
            return IsElementSelected && SelectedUiAction != null;
        }

        #region ViewModel_PropertyChanged()

        /// <summary>
        /// Runs inside the setters of this instance after their changed notifications, so the
        /// handlers below can set further properties and run recursively. It also receives
        /// PropertyChanged from static parameter entries and matches only on the property name.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Switching between static and dynamic mode clears every element and action selection.
            if (string.Equals(e.PropertyName, nameof(IsDynamicViewElement)))
                SelectDynamicViewElementProvider();

            //  When the selected view element changes, reset the selected ui action
            if (string.Equals(e.PropertyName, nameof(SelectedDynamicViewElement)) && SelectedDynamicViewElement != null)
                UpdateSelectedElement();
            //  When the selected view element changes, reset the selected ui action
            if (string.Equals(e.PropertyName, nameof(SelectedStaticViewElement)) && SelectedStaticViewElement != null)
            {
                // Selecting a null element does not clear again, so clearing selections does not
                // loop back here.
                UpdateSelectedElement();

                // The library definition is taken from the selected static element;
                // IsElementSelected is always true at this point.
                LibraryDefinition = IsElementSelected
                    ? new LazyLibraryDefinition(SelectedStaticViewElement.ViewElementDefinition.LibraryDefinition
                        .LibraryDco)
                    : null;
            }

            // Regenerates the element lists for the new parent view, without restoring the node's
            // stored element.
            if (string.Equals(e.PropertyName, nameof(SelectedParentViewDefinition)))
                ToggleViewUiBindings(false);
            // Any of these properties counts as an edit. Example: typing in ValueExpressionText
            // marks the editor dirty and re-queries whether OK can run.
            if (e.WasRaisedForProperty(nameof(SelectedUiAction), nameof(SelectedDynamicViewElement), nameof(DynamicViewElementName),
                    nameof(SelectedStaticViewElement), nameof(SelectedContext), nameof(SelectedParentViewDefinition),
                    nameof(ViewElementExpressionText), nameof(ViewElementListExpressionText),
                    nameof(DynamicUiParameterListExpressionText), nameof(ValueExpressionText),
                    nameof(FileExpressionText), nameof(FilesExpressionText),
                    nameof(SelectedBehaviorViewElementContainer),
                    nameof(BehaviorProcessProperty), nameof(SelectedViewElementIdSuffixText),
                    nameof(CurrentUiParameterBuilderElement), nameof(CurrentUiParameterBuilderValue)))
            {
                MarkDirty();
                OkButtonCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion ViewModel_PropertyChanged()

        /// <summary>
        /// Starts from a cleared state, then turns on only the inputs the action defines with a
        /// non-empty label. A null action leaves the content untouched.
        /// </summary>
        private void ReloadUiActionContent()
        {
            if (SelectedUiAction != null)
            {
                ClearUiActionContent();

                if (SelectedUiAction.ViewElementListInput != null && !string.IsNullOrEmpty(SelectedUiAction.ViewElementListInput.Label))
                {
                    HasViewElementListInput = true;
                    ViewElementListLabel = SelectedUiAction.ViewElementListInput.Label;
                    ViewElementListDescription = SelectedUiAction.ViewElementListInput.Description;
                }

                if (SelectedUiAction.ViewElementInput != null && !string.IsNullOrEmpty(SelectedUiAction.ViewElementInput.Label))
                {
                    HasViewElementInput = true;
                    ViewElementLabel = SelectedUiAction.ViewElementInput.Label;
                    ViewElementDescription = SelectedUiAction.ViewElementInput.Description;
                }

                if (SelectedUiAction.ElementNameListInput != null && !string.IsNullOrEmpty(SelectedUiAction.ElementNameListInput.Label))
                {
                    HasElementNameListInput = true;
                    ElementNameListLabel = SelectedUiAction.ElementNameListInput.Label;
                    ElementNameListDescription = SelectedUiAction.ElementNameListInput.Description;
                }

                if (SelectedUiAction.ValueInput != null && !string.IsNullOrEmpty(SelectedUiAction.ValueInput.Label))
                {
                    HasValueInput = true;
                    ValueLabel = SelectedUiAction.ValueInput.Label;
                    ValueDescription = SelectedUiAction.ValueInput.Description;
                }

                if (SelectedUiAction.FileInput != null && !string.IsNullOrEmpty(SelectedUiAction.FileInput.Label))
                {
                    HasFileInput = true;
                    FileLabel = SelectedUiAction.FileInput.Label;
                    FileDescription = SelectedUiAction.FileInput.Description;
                }

                if (SelectedUiAction.FilesInput != null && !string.IsNullOrEmpty(SelectedUiAction.FilesInput.Label))
                {
                    HasFilesInput = true;
                    FilesLabel = SelectedUiAction.FilesInput.Label;
                    FilesDescription = SelectedUiAction.FilesInput.Description;
                }

                // The behavior input is detected by its BehaviorType rather than by a label, and
                // that type becomes BehaviorEvent.
                if (SelectedUiAction.BehaviorUiParameterListInput != null && !string.IsNullOrEmpty(SelectedUiAction.BehaviorUiParameterListInput.BehaviorType))
                {
                    HasBehaviorUiParameterListInput = true;
                    BehaviorEvent = SelectedUiAction.BehaviorUiParameterListInput.BehaviorType;
                }

                // Static parameters are rebuilt as fresh entries from the action's definitions,
                // after the clear above emptied the dictionary.
                if (SelectedUiAction.StaticUiParameterListInput != null && SelectedUiAction.StaticUiParameterListInput.StaticUiParameters.Count > 0)
                {
                    HasStaticUiParameterListInput = true;
                    ConstructStaticUiParameters();
                }

                // Example: a builder-list input sets the flag false and fills the additional
                // label, which shows the builder. Any other labelled input sets the flag true for
                // a single expression. The return is harmless because this is the last block.
                if (SelectedUiAction.DynamicUiParameterListInput != null && !string.IsNullOrEmpty(SelectedUiAction.DynamicUiParameterListInput.Label))
                {
                    if (SelectedUiAction.DynamicUiParameterListInput.IsUiParameterBuilderList)
                    {
                        HasDynamicUiParameterListInput = false;
                        DynamicUiParameterListLabel = SelectedUiAction.DynamicUiParameterListInput.Label;
                        DynamicUiParameterListAdditionalLabel = SelectedUiAction.DynamicUiParameterListInput.AdditionalLabel;
                        DynamicUiParameterListDescription = SelectedUiAction.DynamicUiParameterListInput.Description;
                        return;
                    }

                    HasDynamicUiParameterListInput = true;
                    DynamicUiParameterListLabel = SelectedUiAction.DynamicUiParameterListInput.Label;
                    DynamicUiParameterListDescription = SelectedUiAction.DynamicUiParameterListInput.Description;
                }
            }
        }

        /// <summary>
        /// Used on a context switch: also drops the parent view, which
        /// SelectDynamicViewElementProvider keeps.
        /// </summary>
        private void ClearNodeEditorSettings()
        {
            SelectedUiAction = null;
            SelectedParentViewDefinition = null;
            SelectedStaticViewElement = null;
            SelectedDynamicViewElement = null;
            DynamicViewElementName = null;
            ClearUiActionContent();
        }

        /// <summary>
        /// Used when switching between static and dynamic mode.
        /// </summary>
        private void SelectDynamicViewElementProvider()
        {
            SelectedUiAction = null;
            SelectedStaticViewElement = null;
            SelectedDynamicViewElement = null;
            DynamicViewElementName = null;
            ClearUiActionContent();
        }

        /// <summary>
        /// Keeps the new element selection and clears only what belonged to the previous element's
        /// action.
        /// </summary>
        private void UpdateSelectedElement()
        {
            ClearUiActionContent();
            SelectedUiAction = null;
        }

        /// <summary>
        /// Resets every input to its empty state. Clearing the two collections raises Reset events,
        /// which OnNodeEditorCollectionChanged ignores, so clearing alone does not mark the editor
        /// dirty.
        /// </summary>
        private void ClearUiActionContent()
        {
            HasViewElementListInput = false;
            ViewElementListLabel = null;
            ViewElementListDescription = null;
            ViewElementListExpressionText = null;
            HasViewElementInput = false;
            ViewElementLabel = null;
            ViewElementDescription = null;
            ViewElementExpressionText = null;

            HasElementNameListInput = false;
            ElementNameListLabel = null;
            ElementNameListDescription = null;
            SelectedElementNameListElements.Clear();

            HasValueInput = false;
            ValueLabel = null;
            ValueDescription = null;
            ValueExpressionText = null;

            HasFileInput = false;
            FileLabel = null;
            FileDescription = null;
            FileExpressionText = null;

            HasFilesInput = false;
            FilesLabel = null;
            FilesDescription = null;
            FilesExpressionText = null;

            HasDynamicUiParameterListInput = false;

            HasBehaviorUiParameterListInput = false;
            // Also cascades to a null behavior property and an empty parameter list.
            SelectedBehaviorViewElementContainer = null;
            BehaviorEvent = null;

            DynamicUiParameterListLabel = null;
            DynamicUiParameterListAdditionalLabel = null;
            DynamicUiParameterListDescription = null;
            DynamicUiParameterListExpressionText = null;

            DynamicUiParameterBuilderCollection.Clear();

            HasStaticUiParameterListInput = false;
            // Clears the dictionary in place. After UpdateNode, the node refers to this same
            // dictionary instance.
            StaticUiActionUiParameters.Clear();
        }

        #region StaticUiParameterListInput

        private void SubscribeToStaticUiActionUiParameterChanges()
        {
            // Entries that store a view Id get their view definition looked up again, so a view
            // chooser shows the stored view.
            var uiActionNodeInterfaceTypesView = StaticUiActionUiParameters.Where(uiParameter =>
                uiParameter.Value.ViewId != null);

            if (!uiActionNodeInterfaceTypesView.IsNullOrEmpty())
            {
                foreach (var uiParameter in uiActionNodeInterfaceTypesView)
                {
                    if (uiParameter.Value.ViewId != null)
                        uiParameter.Value.SelectedViewDefinition =
                            ViewDefinitionService.Current.FindById(uiParameter.Value.ViewId);
                }
            }

            // Every entry gets its own subscription, which AutoCleanupAction registers for
            // removal.
            foreach (var uiParameter in StaticUiActionUiParameters)
            {
                AutoCleanupAction(
                    () => uiParameter.Value.PropertyChanged += ViewModel_PropertyChanged,
                    () => uiParameter.Value.PropertyChanged -= ViewModel_PropertyChanged);
            }
        }

        /// <summary>
        /// Creates one expression entry per static parameter definition of the action, keyed by
        /// name and carrying its editor type.
        /// </summary>
        private void ConstructStaticUiParameters()
        {
            if (SelectedUiAction != null && SelectedUiAction.StaticUiParameterListInput != null &&
                SelectedUiAction.StaticUiParameterListInput.StaticUiParameters.Count > 0)
            {
                foreach (ViewElementUiActionStaticUiParameterInputDefinition param in
                         SelectedUiAction.StaticUiParameterListInput.StaticUiParameters)
                {
                    UiActionNodeStaticUiParameterFieldNameExpression uiActionNodeInterfaceTypeExpression = new UiActionNodeStaticUiParameterFieldNameExpression(param.Name, param.EditorType);
                    StaticUiActionUiParameters.Add(param.Name, uiActionNodeInterfaceTypeExpression);
                }
            }
        }
        //  The action binds the values for the static element so we can bind and parse our expressions
        private void ToggleViewUiBindings(bool initial)
        {
            //  This has to occur so when the selected value changes between context, the initial change does not overwrite the previously set values
            if (availableStaticViewElements != null)
                availableStaticViewElements.Clear();
            // In static mode the static choices are rebuilt. Only on the first call is the stored
            // element restored, matched by both the definition Id and the diagram node Id, so two
            // nodes of the same definition are told apart.
            if (!IsDynamicViewElement)
            {
                GenerateStaticOptionDisplay();

                //  Drop-down calls to perform the initial mapping between the view and diagram node
                if (SourceNode.SelectedStaticViewElementId != null && initial)
                    SelectedStaticViewElement = AvailableStaticViewElements?.FirstOrDefault(o =>
                        o.ViewElementDefinition != null
                        && o.ViewElementDefinition.Id == SourceNode.SelectedStaticViewElementId
                        && o.Id == SourceNode.SelectedStaticViewElementDiagramNodeId);
            }

            // The dynamic list is rebuilt the same way. The stored dynamic element name is
            // restored even when initial is false.
            if (availableDynamicViewElements != null)
                availableDynamicViewElements.Clear();
            if (IsDynamicViewElement)
            {
                GenerateDynamicOptionDisplay();
                if (SourceNode.SelectedDynamicViewElementId != null && initial)
                    SelectedDynamicViewElement = AvailableDynamicViewElements.FirstOrDefault(o =>
                        o.ViewElementDefinition != null
                        && o.ViewElementDefinition.Id == SourceNode.SelectedDynamicViewElementId
                        && o.Id == SourceNode.SelectedDynamicElementId);
                DynamicViewElementName = SourceNode.SelectedDynamicViewElementName;
            }
        }

        private void FixExpressionsOnNodeChange()
        {
            // Runs only when the action defines static parameters and entries exist. Each entry's
            // value text is turned into a parsed expression according to its editor type.
            if (SelectedUiAction != null && SelectedUiAction.StaticUiParameterListInput != null &&
                SelectedUiAction.StaticUiParameterListInput.StaticUiParameters.Count > 0 &&
                !StaticUiActionUiParameters.IsNullOrEmpty())
            {
                foreach (KeyValuePair<string, UiActionNodeStaticUiParameterFieldNameExpression> o in
                         StaticUiActionUiParameters)
                {
                    switch (o.Value.EditorType)
                    {
                        // Icon and toggle values are quoted so they parse as string literals.
                        // Example: text Blue becomes "Blue" before parsing.
                        case "IconChooser":
                        case "YesNoToggle":
                        {
                            o.Value.ValueExpression = DiagramContext.ParseExpression(StringEnclosed(o.Value.ValueExpressionText));
                            break;
                        }

                        // Stores the chosen view's Id and quotes its ViewUrl. With no view chosen,
                        // the Id and text are null, and StringEnclosed(null) yields two quote
                        // characters, an empty string literal.
                        case "ViewChooser":
                        {
                            o.Value.ViewId =
                                o.Value.SelectedViewDefinition == null
                                    ? null
                                    : o.Value.SelectedViewDefinition.Id;
                            o.Value.ValueExpressionText = o.Value.SelectedViewDefinition != null ? o.Value.SelectedViewDefinition.ViewUrl : null;
                            o.Value.ValueExpression = DiagramContext.ParseExpression(StringEnclosed(o.Value.ValueExpressionText));
                            break;
                        }

                        // The selected resource is converted to text and quoted; no resource gives
                        // null text and so an empty literal.
                        case "ResourceChooser":
                        {
                            o.Value.ValueExpressionText =
                                o.Value.SelectedResource.IfNotNull(System.Convert.ToString, null);
                            o.Value.ValueExpression = DiagramContext.ParseExpression(StringEnclosed(o.Value.ValueExpressionText));

                            break;
                        }

                        // The select box value comes from Text rather than ValueExpressionText,
                        // and the quoted text is also kept as the entry's text.
                        case "SelectBox":
                        {
                            o.Value.ValueExpressionText = StringEnclosed(o.Value.Text);
                            o.Value.ValueExpression = DiagramContext.ParseExpression(o.Value.ValueExpressionText);
                            break;
                        }
                        // Any other editor type's text is parsed as written, as an expression, not
                        // a literal.
                        default:
                            o.Value.ValueExpression = DiagramContext.ParseExpression(o.Value.ValueExpressionText);
                            break;

                    }
                }
            }
        }
        private string StringEnclosed(string str)
        {
            // Plain concatenation. Example: Blue gives "Blue", and null gives two quote
            // characters, because C# treats null as an empty string here.
            return "\"" + str + "\"";
        }

        #endregion StaticUiParameterListInput

        #region Event Handler Methods

        private void OnNodeEditorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions and removals count as edits. Reset (from Clear), Replace and Move
            // leave the dirty state alone.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
            {
                MarkDirty();
                this.OkButtonCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region UiParameterList

        private bool DeleteElementNameListCommand_CanExecute(ViewDiagramNode arg)
        {
            // Checks only add mode, so deletion stays allowed while a builder entry is being
            // edited.
            return !InAddMode;
        }

        private void DeleteElementNameListElementCommand_Executed(ViewDiagramNode viewElement)
        {
            SelectedElementNameListElements.Remove(viewElement);
        }

        private void AddElementNameListElementCommand_Executed()
        {
            // Shares InAddMode with the builder add command. PerformAdd later routes the entry by
            // which scratch field is filled.
            InAddMode = true;
            ToggleAddModeAction(InAddMode);
        }

        #endregion UiParameterList

        #region BehaviorProperty

        private void UpdateBehaviorParameters(IList<ParameterAssignmentItem> parameters)
        {
            // The list always starts empty, so a null BehaviorProcessProperty gives an empty list
            // rather than null, and AreBehaviorParametersAvailable becomes false.
            var list = new List<VariableAssignmentData>();

            if (BehaviorProcessProperty != null)
            {
                // Keeps writable input variables, excluding the CurrentUser member and identity
                // tokens, ordered by VariableId.
                var allInputVariables = BehaviorProcessProperty.ProcessDefinition
                    .RetrieveInputVariables()
                    .Where(variable =>
                        variable.IsReadOnly == false &&
                        variable.MemberName != "CurrentUser" && variable.IsIdentityToken == false)
                    .OrderBy(variable => variable.VariableId);

                if (allInputVariables != null)
                {
                    foreach (var inputVariable in allInputVariables)
                    {
                        string initialValue = null;
                        // Initial values are matched by member name. Example: a stored item named
                        // Title with value "x" fills the Title row, and rows with no match start
                        // empty.
                        if (!parameters.IsNullOrEmpty())
                        {
                            var parameterAssignmentItem =
                                parameters.FirstOrDefault(parameter =>
                                    System.Convert.ToString(parameter.Name) ==
                                    inputVariable.MemberName);

                            if (parameterAssignmentItem != null)
                                initialValue =
                                    System.Convert.ToString(parameterAssignmentItem.Value);
                        }

                        VariableAssignmentData itemData = new VariableAssignmentData(inputVariable, initialValue);

                        // Every row is subscribed, so typing a value marks the editor dirty. The
                        // subscription is registered with AutoCleanupAction for removal.
                        AutoCleanupAction
                        (
                            () => itemData.PropertyChanged += OnBehaviorParameterDataPropertyChanged,
                            () => itemData.PropertyChanged -= OnBehaviorParameterDataPropertyChanged
                        );

                        list.Add(itemData);
                    }
                }
            }

            BehaviorParameters = list;
        }

        /// <summary>
        /// Blank or whitespace values are skipped. Example: rows Title="x" and Count="" yield one
        /// item for Title. Rows exist only while a behavior property is set, which is what keeps
        /// the ProcessDefinition read non-null.
        /// </summary>
        private List<ParameterAssignmentItem> BuildBehaviorParameters(IEnumerable<VariableAssignmentData> dataCollection)
        {
            var parameters = new List<ParameterAssignmentItem>();

            if (dataCollection != null)
            {
                foreach (var item in dataCollection)
                {
                    if (string.IsNullOrWhiteSpace(item.Value) == false)
                    {
                        var expression = DiagramContext.ParseExpression(item.Value);
                        parameters.Add(new ParameterAssignmentItem(BehaviorProcessProperty.ProcessDefinition,
                            item.Variable.MemberName, expression));
                    }
                }
            }

            return parameters;
        }

        private void OnBehaviorParameterDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on a parameter row counts as an edit and re-queries the OK
            // command.
            MarkDirty();
            OkButtonCommand.RaiseCanExecuteChanged();
        }

        #endregion BehaviorProperty

    }
}
