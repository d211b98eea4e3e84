/*
 * Defines the option records and the shared view-model base for editing a page instruction node in
 * the process editor. A subclass supplies the list of actions; picking an action exposes its
 * instructions, runs the action's callback and shows the options, and picking an instruction runs
 * that instruction's callback. Both selections call the abstract OnInstructionActionChanged hook.
 * A change monitor watches the two selections and forwards each detected change to
 * OnPropertyChangedAction. The diagram context, variables and element list are all read through
 * PageInstructionNode or CurrentViewElementContainer, so those must be set before the values are
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.VariableDefinition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// An action a user can choose in the editor, together with the instructions that belong to it
    /// and optional hints for auto-completion.
    /// </summary>
    public class PageInstructionActionDetail
    {
        private string _displayName;
        private string _actionName;
        private List<PageInstructionDetail> _instructions;
        private List<string> _autoCompleteInstructions;
        private Action _onSelectAction;
        public string ActionName
        {
            get { return _actionName; }
            private set { _actionName = value; }
        }
        public string DisplayName
        {
            // Falls back to ActionName while no display name is set, so new
            // PageInstructionActionDetail("Open") shows "Open"; assigning null restores that
            // fallback.
            get { return _displayName ?? ActionName; }
            set { _displayName = value; }
        }
        public List<PageInstructionDetail> Instructions
        {
            get { return _instructions; }
            set { _instructions = value; }
        }
        public List<string> AutoCompleteInstructions
        {
            get { return _autoCompleteInstructions; }
            set { _autoCompleteInstructions = value; }
        }
        public Action OnSelectAction
        {
            get { return _onSelectAction; }
            set { _onSelectAction = value; }
        }
        public PageInstructionActionDetail([NotNull] string actionName)
        {
            Guard.NullArgument(actionName, "actionName");
            // Starts with an empty list so AvailableInstructions never hands out null for an
            // action built here, unless a caller later assigns null.
            Instructions = new List<PageInstructionDetail>();
            ActionName = actionName;
        }
        /// <summary>
        /// Equality depends only on ActionName; display name, instructions and callbacks are
        /// ignored. The exact-type check means a subclass instance never equals a base instance
        /// that has the same name.
        /// </summary>
        public override bool Equals(object other)
        {
            if(other == null)
            {
                return false;
            }
            if(ReferenceEquals(this, other))
            {
                return true;
            }
            if(other.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((PageInstructionActionDetail)other);
        }
        public override int GetHashCode()
        {
            // Matches Equals by hashing only ActionName, so equal details land in the same hash
            // bucket.
            return ActionName.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("ActionName: {0}, Instructions: {1}", ActionName, Instructions);
        }
        protected bool Equals(PageInstructionActionDetail other)
        {
            return string.Equals(ActionName, other.ActionName);
        }
    }
    /// <summary>
    /// One instruction offered under an action, identified by its InstructionName.
    /// </summary>
    public class PageInstructionDetail
    {
        private string _instructionName;
        private string _displayName;
        private Action _onSelectAction;
        public string InstructionName
        {
            get { return _instructionName; }
            private set { _instructionName = value; }
        }
        public string DisplayName
        {
            // Shows InstructionName until a display name is set.
            get { return _displayName ?? InstructionName; }
            set { _displayName = value; }
        }
        public Action OnSelectAction
        {
            get { return _onSelectAction; }
            set { _onSelectAction = value; }
        }
        public PageInstructionDetail([NotNull] string instructionName)
        {
            Guard.NullArgument(instructionName, "instructionName");
            InstructionName = instructionName;
        }
        /// <summary>
        /// Two details named "Click" are equal even with different display names or callbacks, and
        /// SelectedInstruction relies on this comparison.
        /// </summary>
        public override bool Equals(object other)
        {
            if(other == null)
            {
                return false;
            }
            if(ReferenceEquals(this, other))
            {
                return true;
            }
            if(other.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((PageInstructionDetail)other);
        }
        public override int GetHashCode()
        {
            return InstructionName.GetHashCode();
        }
        public override string ToString()
        {
            return string.Format("InstructionName: {0}", InstructionName);
        }
        protected bool Equals(PageInstructionDetail other)
        {
            return string.Equals(InstructionName, other.InstructionName);
        }
    }
    public abstract class PageInstructionEditorViewModelBase : DataEditorViewModel, IPageInstructionEditorViewModel
    {
        private ChangeMonitor _changeMonitor;
        private PageInstructionNode _pageInstructionNode;
        private PageInstructionActionDetail _selectedAction;
        private PageInstructionDetail _selectedInstruction;
        private bool _showOptions;
        private Action _onPropertyChangedAction;
        private Action<bool> _toggleAddModeAction;
        private Action<bool> _toggleEditModeAction;
        private IViewElementContainerDefinition _currentViewElementContainer;
        /// <summary>
        /// Called after either selection changes, so a subclass can rebuild its state from the new
        /// action or instruction.
        /// </summary>
        protected abstract void OnInstructionActionChanged();
        /// <summary>
        /// Called only when a non-null PageInstructionNode is assigned.
        /// </summary>
        protected abstract void InitializeNodeEditorViewModel();
        public override IOperatingContext OperatingContext
        {
            // Reaches through DiagramContext, so it needs PageInstructionNode to be set.
            get { return DiagramContext.OperatingContext; }
        }
        public List<PageInstructionDetail> AvailableInstructions
        {
            get
            {
                if(SelectedAction != null)
                {
                    // When an action has exactly one instruction, reading this property selects
                    // it. For example, an action whose list holds only "Submit" makes
                    // SelectedInstruction "Submit" as soon as the view reads the list. Two or more
                    // instructions leave the selection alone.
                    if(SelectedAction.Instructions != null && SelectedAction.Instructions.Count == 1)
                    {
                        SelectedInstruction = SelectedAction.Instructions[0];
                    }
                    return SelectedAction.Instructions;
                }
                else
                {
                    return null;
                }
            }
        }
        public bool ShowOptions
        {
            get { return _showOptions; }
            set
            {
                if(_showOptions == value)
                    return;
                OnPropertyChanging(() => ShowOptions);
                _showOptions = value;
                OnPropertyChanged(() => ShowOptions);
            }
        }
        public abstract List<PageInstructionActionDetail> AvailableActions
        {
            get;
        }
        public PageInstructionActionDetail SelectedAction
        {
            get { return _selectedAction; }
            set
            {
                // Compares by reference, so assigning a different instance with the same
                // ActionName still counts as a change, unlike SelectedInstruction.
                if(ReferenceEquals(_selectedAction, value))
                    return;
                // AvailableInstructions is derived from the selected action, so its notifications
                // surround the change.
                OnPropertyChanging(() => AvailableInstructions);
                OnPropertyChanging(() => SelectedAction);
                _selectedAction = value;
                // Runs after the field is set so the subclass sees the new action. It runs before
                // the action's own callback.
                OnInstructionActionChanged();
                if(_selectedAction != null)
                {
                    if(_selectedAction.OnSelectAction != null)
                    {
                        _selectedAction.OnSelectAction();
                    }
                    // Options are shown whenever an action is chosen. Clearing the action to null
                    // leaves ShowOptions unchanged.
                    ShowOptions = true;
                }
                OnPropertyChanged(() => SelectedAction);
                // This notification comes last, so a re-read of AvailableInstructions can
                // auto-select a single instruction after everything else for the action has run.
                OnPropertyChanged(() => AvailableInstructions);
            }
        }
        public PageInstructionDetail SelectedInstruction
        {
            get { return _selectedInstruction; }
            set
            {
                // Uses the name-based Equals, so replacing the selection with another detail of
                // the same InstructionName does nothing.
                if(Equals(_selectedInstruction, value))
                    return;
                OnPropertyChanging(() => SelectedInstruction);
                _selectedInstruction = value;
                // Here the changed notification comes before the hook and callback, which is the
                // reverse of the order in SelectedAction.
                OnPropertyChanged(() => SelectedInstruction);
                OnInstructionActionChanged();
                if(_selectedInstruction != null)
                {
                    if(_selectedInstruction.OnSelectAction != null)
                    {
                        _selectedInstruction.OnSelectAction();
                    }
                }
            }
        }
        public Action OnPropertyChangedAction
        {
            get { return _onPropertyChangedAction; }
            set
            {
                if(Equals(_onPropertyChangedAction, value))
                    return;
                OnPropertyChanging(() => OnPropertyChangedAction);
                _onPropertyChangedAction = value;
                OnPropertyChanged(() => OnPropertyChangedAction);
            }
        }
        public PageInstructionNode PageInstructionNode
        {
            get { return _pageInstructionNode; }
            set
            {
                if(Equals(_pageInstructionNode, value))
                    return;
                // DiagramContext, OperatingContext and AvailableVariables are all read from the
                // node, so each is announced along with it.
                OnPropertyChanging(() => DiagramContext);
                OnPropertyChanging(() => OperatingContext);
                OnPropertyChanging(() => AvailableVariables);
                OnPropertyChanging(() => PageInstructionNode);
                _pageInstructionNode = value;
                OnPropertyChanged(() => DiagramContext);
                OnPropertyChanged(() => OperatingContext);
                OnPropertyChanged(() => AvailableVariables);
                OnPropertyChanged(() => PageInstructionNode);
                if(_pageInstructionNode != null)
                {
                    InitializeNodeEditorViewModel();
                }
            }
        }
        public Action<bool> ToggleAddModeAction
        {
            get { return _toggleAddModeAction; }
            set
            {
                OnPropertyChanging(() => ToggleAddModeAction);
                if(Equals(ToggleAddModeAction, value))
                    return;
                _toggleAddModeAction = value;
                OnPropertyChanged(() => ToggleAddModeAction);
            }
        }
        public Action<bool> ToggleEditModeAction
        {
            get { return _toggleEditModeAction; }
            set
            {
                OnPropertyChanging(() => ToggleEditModeAction);
                if(Equals(ToggleEditModeAction, value))
                    return;
                _toggleEditModeAction = value;
                OnPropertyChanged(() => ToggleEditModeAction);
            }
        }
        public virtual void PerformAdd()
        {
        }
        public virtual void CancelAdd()
        {
        }
        public virtual void PerformEdit()
        {
        }
        public virtual void CancelEdit()
        {
        }
        /// <summary>
        /// AllAvailableElements is computed from this container, so setting it notifies both
        /// properties.
        /// </summary>
        public IViewElementContainerDefinition CurrentViewElementContainer
        {
            get { return _currentViewElementContainer; }
            set
            {
                if(Equals(_currentViewElementContainer, value))
                    return;
                OnPropertyChanging(() => AllAvailableElements);
                OnPropertyChanging(() => CurrentViewElementContainer);
                _currentViewElementContainer = value;
                OnPropertyChanged(() => AllAvailableElements);
                OnPropertyChanged(() => CurrentViewElementContainer);
            }
        }

        public IProcessDiagramContext DiagramContext
        {
            get
            {
                // Assumes PageInstructionNode is set; there is no null check here.
                return PageInstructionNode.DiagramContext;
            }
        }
        public IVariableDefinitionCollection AvailableVariables
        {
            get
            {
                return PageInstructionNode.DiagramContextVariableDefinitions;
            }
        }
        public IEnumerable<ViewDiagramNode> AllAvailableElements
        {
            get
            {
                // Sorts all diagram nodes of the current container by BehaviorAccessElementName.
                // This needs CurrentViewElementContainer to be set.
                return CurrentViewElementContainer.RetrieveAllDiagramNodes().OrderBy(element => element.BehaviorAccessElementName);
            }
        }
        public ChangeMonitor ChangeMonitor
        {
            get { return _changeMonitor; }
        }
        /// <summary>
        /// Each AutoCleanupAction pairs a setup delegate with its cleanup delegate. The monitor is
        /// created in the first pair and subscribed to in the second, so the second pair depends on
        /// the first.
        /// </summary>
        protected PageInstructionEditorViewModelBase(IView view) : base(view)
        {
            AutoCleanupAction(() =>
                                  {
                                      _changeMonitor = new ChangeMonitor(this);
                                  }
                , () =>
                      {
                          _changeMonitor.StopMonitoring();
                      });
            AutoCleanupAction(() =>
                                  {
                                      _changeMonitor.ChangeDetected += HandlePropertyChanged;
                                  }
                , () =>
                      {
                          _changeMonitor.ChangeDetected -= HandlePropertyChanged;
                      });
            // Only SelectedAction and SelectedInstruction are registered for monitoring; other
            // properties do not lead to OnPropertyChangedAction.
            ChangeMonitor.MonitorProperties<PageInstructionEditorViewModelBase>
                (this,
                 model => model.SelectedAction,
                 model => model.SelectedInstruction
                );
        }
        /// <summary>
        /// Has the shape of a PropertyChangedEventHandler, so it can be attached to another
        /// object's PropertyChanged event. It re-raises the same property name on this view model.
        /// </summary>
        public void RaisePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            OnPropertyChanged(eventArgs.PropertyName);
        }
        /// <summary>
        /// Turns the monitor's ChangeDetected event into a call to OnPropertyChangedAction, if one
        /// is set.
        /// </summary>
        private void HandlePropertyChanged(object o, EventArgs s)
        {
            if(OnPropertyChangedAction != null)
            {
                OnPropertyChangedAction();
            }
        }
    }
}
