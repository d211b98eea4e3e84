/*
 * Edits the input/output variables of a process start node as observable rows.
 * InitializeNodeEditorViewModel copies the node's variable definitions into ProcessVariableData
 * rows, locking some by process kind, and any later change to that collection marks the editor
 * dirty. UpdateNode converts the rows back into definitions on the node. Three flags (add, edit,
 * add-from-form) decide what the shared confirm and cancel commands do, and their setters re-query
 * the commands' CanExecute. AddUpdateCommand, ClearCommand and RefreshVariablesCommand have public
 * setters and are not created here; the confirm and cancel paths invoke them when the matching
 * mode is active.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Prism.Commands;

#endregion

namespace Renravel.UI.View.ProcessEditor {
    public class StartNodeEditorViewModel : ProcessNodeViewModelBase, IStartNodeEditorViewModel {
        #region fields

        /// <summary>
        /// Used only to offer descendant data types for version or audit variables in UI action
        /// processes.
        /// </summary>
        private readonly ITypeDefinitionService _typeDefinitionService;
        /// <summary>
        /// Cache behind FormViewElementDefinition, filled on first read.
        /// </summary>
        private IViewElementDefinition _formViewElementDefinition;
        /// <summary>
        /// The three mode flags are independent fields; CancelCommandExecute and
        /// AddUpdateVariableData check add or edit mode before add-form mode, so that order decides
        /// which one wins.
        /// </summary>
        private bool _inAddFormMode;
        private bool _inAddMode;
        private bool _inEditMode;
        private DelegateCommand _addUpdateCommand;
        private DelegateCommand _addFormCommand;
        private DelegateCommand _clearCommand;
        private DelegateCommand _refreshVariablesCommand;
        private DelegateCommand _addUpdateVariableDataCommand;
        private ObservableCollection<ProcessVariableData> _processInputOutputVariables;
        private ViewDiagramNode _selectedForm;

        #endregion

        #region properties

        /// <summary>
        /// Delegated to while InAddMode or InEditMode is true; the add/update path calls it without
        /// a null check, so it must be assigned before either mode turns on.
        /// </summary>
        public DelegateCommand AddUpdateCommand {
            get { return _addUpdateCommand; }
            set {
                if (ReferenceEquals(_addUpdateCommand, value)) {
                    return;
                }

                OnPropertyChanging();
                _addUpdateCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand AddFormCommand {
            get { return _addFormCommand; }
            set {
                if (ReferenceEquals(_addFormCommand, value)) {
                    return;
                }

                OnPropertyChanging();
                _addFormCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by cancel while adding or editing; the call is null-conditional, so an unset command
        /// makes cancel do nothing in those modes.
        /// </summary>
        public DelegateCommand ClearCommand {
            get { return _clearCommand; }
            set {
                if (ReferenceEquals(_clearCommand, value)) {
                    return;
                }

                OnPropertyChanging();
                _clearCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Executed after form variables are added, if assigned.
        /// </summary>
        public DelegateCommand RefreshVariablesCommand {
            get { return _refreshVariablesCommand; }
            set {
                if (ReferenceEquals(_refreshVariablesCommand, value)) {
                    return;
                }

                OnPropertyChanging();
                _refreshVariablesCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created in ConfigureCommands; mode setters use null-conditional calls on it because they
        /// may run before it exists.
        /// </summary>
        public DelegateCommand AddUpdateVariableDataCommand {
            get { return _addUpdateVariableDataCommand; }
            private set {
                if (ReferenceEquals(_addUpdateVariableDataCommand, value)) {
                    return;
                }

                OnPropertyChanging();
                _addUpdateVariableDataCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Fetched once from the current service instance and reused afterwards.
        /// </summary>
        public IViewElementDefinition FormViewElementDefinition {
            get { return _formViewElementDefinition ?? (_formViewElementDefinition = MiriRa.View.ViewElementDefinitionService.Current.FormViewElementDefinition); }
        }

        /// <summary>
        /// False for UI action and redo processes, and while a form is being picked.
        /// </summary>
        public bool IsAddEnabled {
            get { return !InAddFormMode && CanEnterAddMode(); }
        }

        /// <summary>
        /// AddFormCommand is called here without a null check, so this setter must not run before
        /// ConfigureCommands has created it.
        /// </summary>
        public bool InAddMode {
            get { return _inAddMode; }
            set {
                if (_inAddMode == value) {
                    return;
                }
                OnPropertyChanging();
                _inAddMode = value;
                OnPropertyChanged();
                AddFormCommand.RaiseCanExecuteChanged();
                AddUpdateVariableDataCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool InEditMode {
            get { return _inEditMode; }
            set {
                if (_inEditMode == value) {
                    return;
                }
                OnPropertyChanging();
                _inEditMode = value;
                OnPropertyChanged();
                AddFormCommand.RaiseCanExecuteChanged();
                AddUpdateVariableDataCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool InAddFormMode {
            get { return _inAddFormMode; }
            set {
                if (_inAddFormMode == value) {
                    return;
                }
                // IsAddEnabled is computed from this flag, so its change is announced together
                // with the flag's own.
                OnPropertyChanging(() => IsAddEnabled);
                OnPropertyChanging();
                _inAddFormMode = value;
                OnPropertyChanged(() => IsAddEnabled);
                OnPropertyChanged();
                AddFormCommand.RaiseCanExecuteChanged();
                AddUpdateVariableDataCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Every property derived from the node's process definition is announced along with the
        /// node, since replacing the node can change all of them.
        /// </summary>
        public new StartNode SourceNode {
            get { return (StartNode)base.SourceNode; }
            set {
                OnPropertyChanging(() => CurrentProcessDefinition);
                OnPropertyChanging(() => IsAddEnabled);
                OnPropertyChanging(() => BaseProcessDefinition);
                OnPropertyChanging(() => IsReversalProcess);
                OnPropertyChanging(() => IsTestProcess);
                OnPropertyChanging(() => IsRedoProcess);
                OnPropertyChanging();
                if (ReferenceEquals(SourceNode, value)) {
                    return;
                }

                base.SourceNode = value;
                OnPropertyChanged(() => CurrentProcessDefinition);
                OnPropertyChanged(() => IsAddEnabled);
                OnPropertyChanged(() => BaseProcessDefinition);
                OnPropertyChanged(() => IsReversalProcess);
                OnPropertyChanged(() => IsTestProcess);
                OnPropertyChanged(() => IsRedoProcess);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// May be null; CreateIuputVariableFromProcessInputOutput takes a different branch when a
        /// base process exists.
        /// </summary>
        public IProcessDefinition BaseProcessDefinition {
            get { return CurrentProcessDefinition.BaseProcessDefinition; }
        }

        public ObservableCollection<ProcessVariableData> ProcessInputOutputVariables {
            get { return _processInputOutputVariables; }
            set {
                OnPropertyChanging();
                if (ReferenceEquals(ProcessInputOutputVariables, value)) {
                    return;
                }

                _processInputOutputVariables = value;
                OnPropertyChanged();
            }
        }

        public bool IsReversalProcess {
            get { return CurrentProcessDefinition.Classification.HasFlag(ProcessClassificationType.Reversal); }
        }

        public bool IsTestProcess {
            get { return CurrentProcessDefinition.IsUnitTest; }
        }

        /// <summary>
        /// Rebuilt by ObtainAvailableFormElements on every read, returning a new collection each
        /// time.
        /// </summary>
        public ObservableCollection<ViewDiagramNode> AvailableFormElements {
            get { return ObtainAvailableFormElements(); }
        }

        /// <summary>
        /// In add-form mode the confirm command is enabled only with a selection, so its CanExecute
        /// is re-queried here.
        /// </summary>
        public ViewDiagramNode SelectedForm {
            get { return _selectedForm; }
            set {
                if (ReferenceEquals(_selectedForm, value)) {
                    return;
                }

                OnPropertyChanging();
                _selectedForm = value;
                OnPropertyChanged();
                AddUpdateVariableDataCommand?.RaiseCanExecuteChanged();
            }
        }

        private bool IsRedoProcess {
            get { return CurrentProcessDefinition.Classification.HasFlag(ProcessClassificationType.Redo); }
        }

        /// <summary>
        /// All process-level properties go through this; it needs a SourceNode whose DiagramContext
        /// is set.
        /// </summary>
        private IProcessDefinition CurrentProcessDefinition {
            get { return SourceNode.DiagramContext.ProcessDefinition; }
        }

        #endregion

        #region construction and finalization

        [MethodImpl(MethodImplOptions.NoInlining)]
        public StartNodeEditorViewModel(IStartNodeEditorView view, ITypeDefinitionService typeDefinitionService) : base(view) {
            _typeDefinitionService = typeDefinitionService;
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ConfigureCommands() {
            base.ConfigureCommands();
            // Base commands are configured first; the confirm, add-form and cancel commands are
            // then created or replaced with this editor's versions.
            AddUpdateVariableDataCommand = new DelegateCommand(AddUpdateVariableData, CanAddUpdateVariableData);
            AddFormCommand = new DelegateCommand(ShowDataEditor, CanAddForm);
            CancelButtonCommand = new DelegateCommand(CancelCommandExecute);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeNodeEditorViewModel() {
            // The rows are a converted snapshot: editing them does not touch the node until
            // UpdateNode runs.
            ProcessInputOutputVariables =
                new ObservableCollection<ProcessVariableData>(
                    SourceNode.InputOutputVariableDefinitions.Select(CreateProcessInputOutputFromInputVariable).ToList());

            // The handler is attached and its removal registered in one call, so the cleanup
            // action detaches the same delegate.
            AutoCleanupAction(
                () => ProcessInputOutputVariables.CollectionChanged += ProcessInputOutputVariablesStateMarker,
                () => ProcessInputOutputVariables.CollectionChanged -= ProcessInputOutputVariablesStateMarker
            );
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void UpdateNode() {
            // Each row is converted back; a row with an empty name or no effective data type
            // yields a null entry in the list passed to the node.
            SourceNode.SetInputOutputVariableDefinitions(
                ProcessInputOutputVariables.Select(CreateIuputVariableFromProcessInputOutput).ToList()
            );
        }

        #region operations

        #region local stuff

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IVariableDefinition CreateIuputVariableFromProcessInputOutput(ProcessVariableData o) {
			// Rows without a name or effective type fall through to the null result at the end.
			if(!o.VariableName.IsEmpty() && o.EffectiveDataType != null) {
				ITypeDefinition dataType = o.EffectiveDataType;

				// Optional rows of a wrappable type get a nullable wrapper; a non-optional row, or
				// a type that does not support the wrapper, keeps the plain type.
				if(o.EffectiveDataType.SupportsNullableWrapper && o.IsOptional) {
					dataType = new NullableTypeDefinition((INullableTypeWrappable) dataType);
				}

				// An existing read-only definition with the same name is returned as is, so type
				// or option edits on that row are not applied.
				IVariableDefinition variableDefinition = SourceNode.InputOutputVariableDefinitions.FirstOrDefault(variable => variable.MemberName == o.VariableName && variable.IsReadOnly);

				if(variableDefinition != null) {
					return variableDefinition;
				} else if(BaseProcessDefinition != null) {
					IVariableDefinitionCollection overridableVariables = BaseProcessDefinition.RetrieveOverridableVariableCollection();

					if(overridableVariables[o.VariableName] != null) {
						overridableVariables[o.VariableName].DataType = dataType;
						return overridableVariables[o.VariableName];
					}
				} else {
					// A new definition is created only when there is no base process; it keeps the
					// row's Id and copies the optional, UI parameter and classification settings.
					return new VariableDefinition(o.VariableName, dataType, o.VariableType, VariableClassificationType.InputOrOutput, o.Id) {
					                                                                                                                   IsOptional = o.IsOptional,
					                                                                                                                   SendUiParameters = o.SendUiParameters,
					                                                                                                                   Classification = o.Classification
					                                                                                                                  };
				}
			}

			return null;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private ProcessVariableData CreateProcessInputOutputFromInputVariable(IVariableDefinition o) {
            // Locking rules are applied after the row is built, so each later rule overrides the
            // flags set by FromVariableDefinition.
            ProcessVariableData visualVariableData = ProcessVariableData.FromVariableDefinition(o, OperatingContext);

            // In redo processes every row becomes locked and non-deletable.
            if (IsRedoProcess) {
                visualVariableData.IsDeletable = false;
                visualVariableData.IsLocked = true;
            }

            // In UI action processes every row except identity tokens is locked and non-deletable.
            if (CurrentProcessDefinition.ProcessType == ProcessType.UiAction && !o.IsIdentityToken) {
                visualVariableData.IsDeletable = false;
                visualVariableData.IsLocked = true;

                // Exception: UI input or output variables whose type is classified as version or
                // audit may switch to a related type, so their data type is unlocked with a list
                // of choices.
                if ((o.VariableType == VariableType.ActionUiInput || o.VariableType == VariableType.ActionUiOutput) && o.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.Version, TypeDefinitionClassification.Audit)) {
                    IVariableDefinition overrideReference = null;

                    // When the base process has a variable with the same VariableId, its declared
                    // type is used as the root of the type graph instead of this variable's own.
                    if (BaseProcessDefinition != null) {
                        overrideReference = BaseProcessDefinition.RetrieveInputOutputVariables().FirstOrDefault(variable => variable.VariableId == o.VariableId);
                    }

                    IVariableDefinition actualReference = overrideReference ?? o;
                    List<ITypeDefinition> compatibleDataTypes = _typeDefinitionService.FindDescendantGraph(actualReference.DataType, DiagramContext.OperatingContext).ToList();

                    // If the type service returns no descendants, the root type itself becomes the
                    // single choice, so the list is never empty.
                    if (!compatibleDataTypes.Any()) compatibleDataTypes.Add(actualReference.DataType);

                    visualVariableData.CompatibleDataTypes = compatibleDataTypes;
                    visualVariableData.IsDataTypeLocked = false;
                }
            }

            return visualVariableData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInputOutputVariablesStateMarker(object sender, NotifyCollectionChangedEventArgs e) {
            // Any add, remove, replace, move or reset of the rows counts as an unsaved change.
            MarkDirty();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelCommandExecute() {
            // Cancel undoes only the innermost active mode: add or edit is cleared first, form
            // picking second, and only with no mode active are all changes discarded.
            if (InEditMode || InAddMode) {
                ClearCommand?.Execute();
            } else if (_inAddFormMode) {
                SelectedForm = null;
                InAddFormMode = false;
            } else {
                DiscardChanges();
            }

            AddFormCommand.RaiseCanExecuteChanged();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanAddUpdateVariableData() {
            // In add or edit mode this mirrors AddUpdateCommand; in add-form mode it needs a
            // selected form; with no mode active it is always enabled so changes can be committed.
            if (InAddMode || InEditMode) return AddUpdateCommand.CanExecute();

            return !_inAddFormMode || SelectedForm != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddUpdateVariableData() {
            if (InAddMode || InEditMode) {
                if (AddUpdateCommand.CanExecute()) {
                    // Marked dirty before the delegated command runs, even if that command changes
                    // no rows.
                    MarkDirty();
                    AddUpdateCommand.Execute();
                }
            } else if (_inAddFormMode) {
                AddVariablesFromForm();
            } else {
                CommitChanges();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanAddForm() {
            // Adding from a form needs an owner that holds view elements and no mode already
            // active.
            return ProcessOwner is IViewElementContainerDefinition && !InAddMode && !InEditMode && !InAddFormMode;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowDataEditor() {
            // Switching the flag also turns off CanAddForm, so the extra re-query updates the
            // button right away.
            InAddFormMode = true;
            AddFormCommand.RaiseCanExecuteChanged();
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void AddVariablesFromForm() {
            // Add-form mode is always left at the end, including when no form is selected or the
            // form yields no variables.
            if (SelectedForm != null) {
                List<IVariableDefinition> formVariableDefinitions = DetermineFormVariableDefinitions();

                if (formVariableDefinitions.Any()) {
                    foreach (IVariableDefinition formVariableDefinition in formVariableDefinitions) {
                        // Names already present win: with rows Name and a form giving Name and
                        // Age, only Age is added.
                        if (ProcessInputOutputVariables.All(inputOutputVariable => inputOutputVariable.VariableName != formVariableDefinition.MemberName))
                            ProcessInputOutputVariables.Add(CreateProcessInputOutputFromInputVariable(formVariableDefinition));
                    }

                    // Runs whenever the form produced definitions, even if all of them were
                    // skipped as duplicates.
                    RefreshVariablesCommand?.Execute();
                }
            }

            SelectedForm = null;
            InAddFormMode = false;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private List<IVariableDefinition> DetermineFormVariableDefinitions() {
            List<IVariableDefinition> result = new List<IVariableDefinition>();

            // Only direct nested nodes that provide a value are used; the list is materialized
            // once before the loop.
            IEnumerable<ViewElementDiagramNode> formElements = SelectedForm.NestedNodes.OfType<ViewElementDiagramNode>().Where(node => node.IsValueProvider).ToList();

            foreach (ViewElementDiagramNode formElement in formElements) {
                // Elements whose parameter type cannot be determined produce no variable.
                ITypeDefinition formElementDataType = formElement.DetermineNodeParameterDataType(true);

                if (formElementDataType != null) {
                    // Each becomes an optional UI input named after the element's access name,
                    // with no id and a form element classification.
                    VariableDefinition variableDefinition = new VariableDefinition(formElement.BehaviorAccessElementName, formElementDataType, VariableType.ActionUiInput, VariableClassificationType.FormElement, null) {IsOptional = true};
                    result.Add(variableDefinition);
                }
            }

            return result;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        private ObservableCollection<ViewDiagramNode> ObtainAvailableFormElements() {
            IEnumerable<ViewDiagramNode> result = Enumerable.Empty<ViewDiagramNode>();
            IViewElementContainerDefinition container = ProcessOwner as IViewElementContainerDefinition;

            if (container != null) {
                // Candidate forms are non-list view element nodes whose element has an ancestor
                // named Form, ordered by access name; an owner that is not a container yields an
                // empty collection.
                result = container.RetrieveAllDiagramNodes().OfType<ViewElementDiagramNode>().Where(node => node.ViewElement != null && !node.IsList && ViewElementDefinitionService.Current.FindAncestors(node.ViewElement).Any(ancestorNode => ancestorNode.Name == "Form")).OrderBy(node => node.BehaviorAccessElementName);
            }

            return result.ToObservable();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanEnterAddMode()
        {
            // Manual adding is off for UI action and redo processes, which matches the locking
            // applied to their rows in CreateProcessInputOutputFromInputVariable.
            return CurrentProcessDefinition.ProcessType != ProcessType.UiAction && !IsRedoProcess;
        }
		#endregion

		#endregion


    }
}
