/*
 * A view model edits a retrieve-event-parameters process node. The user picks an entity definition
 * that has events, the process property of one of its events, and a UI event variable expression,
 * then builds a list that maps expressions onto input variables of that property's process
 * definition. InitializeNodeEditorViewModel copies the node's state into this view model, and
 * UpdateNode writes it back. A pair of fields, CurrentParameter and OriginalParameter, drives an
 * add/edit sub-mode. While CurrentParameter is null, AddUpdateParameterCommand commits the whole
 * node; otherwise it saves only the one parameter. Changes to the selections, the mapping list or
 * the working parameter mark the node dirty and re-query command availability.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.Process;
    using MiriRa.TypeDefinition;
    using Prism.Commands;
    using Prism.Regions;

    public class RetrieveEventParametersNodeEditorViewModel : ProcessNodeViewModelBase, IRetrieveEventParametersNodeEditorViewModel
    {

        #region Fields

        /// <summary>
        /// Working copy of the mapping being added or edited; null means the editor is in list mode
        /// rather than the parameter sub-mode.
        /// </summary>
        private VariableAssignmentData currentParameter;

        private IEntityDefinition entityDefinition;

        private ProcessEntityDefinitionProperty selectedProcessProperty;

        private DelegateCommand addUpdateParameterCommand;

        private DelegateCommand<VariableAssignmentData> deleteParameterCommand;

        private DelegateCommand<VariableAssignmentData> editParameterCommand;

        private DelegateCommand addButtonCommand;

        private string uiEventVariable;

        private ObservableCollection<ProcessEntityDefinitionProperty> processProperties;

        private ObservableCollection<IEntityDefinition> availableEntityDefinitions;

        private ObservableCollection<VariableAssignmentData> parameterMappings;

        /// <summary>
        /// Row of ParameterMappings that the working copy will overwrite on save; null while adding
        /// a new row.
        /// </summary>
        private VariableAssignmentData originalParameter;

        /// <summary>
        /// Input variables of the selected property's process definition, offered as mapping
        /// targets; null when no property is selected.
        /// </summary>
        private IList<IVariableDefinition> availableParameters;

        #endregion

        #region Constructors

        public RetrieveEventParametersNodeEditorViewModel(IRetrieveEventParametersNodeEditorView view) : base(view)
        {

            #region Implementation

            // nothing to do

            #endregion

        }

        #endregion

        #region Methods

        /// <summary>
        /// CancelButtonCommand is reassigned here so cancel first leaves the parameter sub-mode and
        /// only discards node changes when no parameter is open.
        /// </summary>
        protected override void ConfigureCommands()
        {

            #region Implementation

            base.ConfigureCommands();
            AddUpdateParameterCommand = new DelegateCommand(AddUpdateParameterCommandExecute, AddUpdateParameterCommandCanExecute);
            AddButtonCommand = new DelegateCommand(AddButtonCommandExecute, AddButtonCommandCanExecute);
            EditParameterCommand = new DelegateCommand<VariableAssignmentData>(EditParameterCommandExecute, EditParameterCommandCanExecute);
            DeleteParameterCommand = new DelegateCommand<VariableAssignmentData>(DeleteParameterCommandExecute, DeleteParameterCommandCanExecute);
            CancelButtonCommand = new DelegateCommand(CancelButtonCommandExecute);

            #endregion

        }

        /// <summary>
        /// All mappings on the node are removed and then re-added from the list, so rows deleted in
        /// the editor disappear from the node. Each row passes its expression text and the
        /// MemberName of its variable.
        /// </summary>
        protected override void UpdateNode()
        {

            #region Implementation

            SourceNode.EntityDefinition = EntityDefinition;
            SourceNode.ProcessProperty = SelectedProcessProperty;
            SourceNode.UiEventVariable = DiagramContext.ParseExpression(UiEventVariable);
            SourceNode.RemoveAllParameterMappings();
            foreach (var variableAssignment in ParameterMappings)
            {
                SourceNode.AddParameterMapping(variableAssignment.Value, variableAssignment.Variable.MemberName);
            }

            #endregion

        }

        /// <summary>
        /// Order matters here. entityDefinition and selectedProcessProperty are set through their
        /// fields, not their setters, so no change events fire. Setting the property through its
        /// setter would call UpdateParameterMappings(null) and wipe the stored mappings. The
        /// property list is filled before the stored property is restored. The PropertyChanged
        /// handler is attached last, so the initial UiEventVariable assignment does not mark the
        /// node dirty.
        /// </summary>
        protected override void InitializeNodeEditorViewModel()
        {

            #region Implementation

            ProcessProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
            // Only entity definitions that declare at least one event are offered.
            AvailableEntityDefinitions = EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext).Where(entityDefinition => entityDefinition.Events.IsNotEmpty()).ToObservable();
            // The stored expression is shown as its string form, or null when the node has none.
            UiEventVariable = SourceNode.UiEventVariable.IfNotNull<IExpression, string>(Convert.ToString, null);
            entityDefinition = SourceNode.EntityDefinition;
            UpdateProcessProperties();
            selectedProcessProperty = SourceNode.ProcessProperty;
            UpdateParameterMappings(SourceNode.RetrieveParameterMappings());
            // The subscribe and unsubscribe actions are handed to AutoCleanupAction as a pair.
            AutoCleanupAction(() => { PropertyChanged += InitializeNodeEditorViewModel_PropertyChanged; }, () => { PropertyChanged -= InitializeNodeEditorViewModel_PropertyChanged; });

            #endregion

        }

        /// <summary>
        /// Cancel works on two levels. With a parameter open it only drops the working copy and
        /// returns to list mode. Otherwise it discards the node edits.
        /// </summary>
        private void CancelButtonCommandExecute()
        {

            #region Implementation

            // Check if currently a parameter is available
            if (IsCurrentParameterAvailable)
            {
                // Discard the changes for current parameter
                CurrentParameter = null;
                OriginalParameter = null;
            }
            else
            {
                // Discard the changes made for event parameter node
                DiscardChanges();
            }

            #endregion

        }

        /// <summary>
        /// Row actions and Add are disabled while a parameter is open, so OriginalParameter cannot
        /// be replaced under an unfinished edit. The CurrentParameter setter re-queries them.
        /// </summary>
        private bool DeleteParameterCommandCanExecute(VariableAssignmentData obj)
        {

            #region Implementation

            return !IsCurrentParameterAvailable;

            #endregion

        }

        private void DeleteParameterCommandExecute(VariableAssignmentData obj)
        {

            #region Implementation

            ParameterMappings.Remove(obj);

            #endregion

        }

        private bool EditParameterCommandCanExecute(VariableAssignmentData arg)
        {

            #region Implementation

            return !IsCurrentParameterAvailable;

            #endregion

        }

        /// <summary>
        /// The edit works on a copy, so cancel leaves the row untouched. The row itself is kept so
        /// a save can write the copy's values back into it.
        /// </summary>
        private void EditParameterCommandExecute(VariableAssignmentData o)
        {

            #region Implementation

            CurrentParameter = new VariableAssignmentData(o.Variable, o.Value);
            OriginalParameter = o;

            #endregion

        }

        private bool AddButtonCommandCanExecute()
        {

            #region Implementation

            return !IsCurrentParameterAvailable;

            #endregion

        }

        /// <summary>
        /// An empty assignment with no original puts the editor into add mode.
        /// </summary>
        private void AddButtonCommandExecute()
        {

            #region Implementation

            CurrentParameter = new VariableAssignmentData(null, null);
            OriginalParameter = null;

            #endregion

        }

        /// <summary>
        /// The same command means two things. In list mode it commits the node and needs an entity,
        /// a property, a non-blank event variable and at least one mapping. For example, with
        /// entity and property chosen and variable "x" but an empty list, it returns false. In the
        /// sub-mode it needs a non-blank value and a chosen variable.
        /// </summary>
        private bool AddUpdateParameterCommandCanExecute()
        {

            #region Implementation

            if (!IsCurrentParameterAvailable)
            {
                return EntityDefinition != null && SelectedProcessProperty != null && !string.IsNullOrWhiteSpace(UiEventVariable) && ParameterMappings.Any();
            }

            return !string.IsNullOrWhiteSpace(CurrentParameter.Value) && CurrentParameter.Variable != null;

            #endregion

        }

        /// <summary>
        /// In edit mode the copy's values are written into the existing row. Changing a row's
        /// contents raises no CollectionChanged, so MarkDirty is called directly. In add mode the
        /// Add raises CollectionChanged, whose handler marks the node dirty.
        /// </summary>
        private void AddUpdateParameterCommandExecute()
        {

            #region Implementation

            // Check if Edit mode
            if (IsEditMode)
            {
                // Update the changes for original parameter
                OriginalParameter.Variable = CurrentParameter.Variable;
                OriginalParameter.Value = CurrentParameter.Value;

                // Mark process node as dirty
                MarkDirty();
            }
            // Check if Add mode
            else if (IsAddMode)
            {
                // Add new parameter to mapping
                ParameterMappings.Add(CurrentParameter);
            }
            else
            {
                CommitChanges();
            }

            // Every branch ends back in list mode.
            CurrentParameter = null;
            OriginalParameter = null;

            #endregion

        }

        /// <summary>
        /// The existing collection is cleared rather than replaced, so views bound to it keep the
        /// same instance. It gets one entry per event of the entity definition.
        /// SelectedProcessProperty is left as it is.
        /// </summary>
        private void UpdateProcessProperties()
        {

            #region Implementation

            if (ProcessProperties == null)
            {
                ProcessProperties = new ObservableCollection<ProcessEntityDefinitionProperty>();
            }
            else
            {
                ProcessProperties.Clear();
            }

            if (EntityDefinition != null)
            {
                ProcessProperties.AddRange(EntityDefinition.Events.Select(currentEvent => currentEvent.ProcessProperty));
            }

            #endregion

        }

        /// <summary>
        /// Builds the editable rows from a stored mapping of expression to variable. The
        /// SelectedProcessProperty setter passes null, so choosing another property yields an empty
        /// list.
        /// </summary>
        private void UpdateParameterMappings(Dictionary<IExpression, IVariableDefinition> parameterMappings)
        {

            #region Implementation

            AvailableParameters = SelectedProcessProperty?.ProcessDefinition.RetrieveInputVariables().ToList();
            var parameterAssignments = new ObservableCollection<VariableAssignmentData>();
            // With no stored mappings or no input variables, the list stays empty.
            if (!parameterMappings.IsNullOrEmpty() && AvailableParameters.IsNotEmpty())
            {
                // Rows follow the order of the input variables. Stored mappings whose member is
                // not an input of the process produce no row. For example, with inputs A and B and
                // stored {e1→A, e2→C}, only one row (A, "e1") results.
                foreach (var inputParameter in AvailableParameters)
                {
                    var matchingParameters = parameterMappings.Where(keyValuePair => keyValuePair.Value.MemberName == inputParameter.MemberName);
                    if (matchingParameters.IsNotEmpty())
                    {
                        // Each key mapped to the same member yields its own row, so two
                        // expressions mapped to A give two rows.
                        foreach (var parameterMapping in matchingParameters)
                        {
                            // The row takes the variable from the process definition, not the
                            // stored one, and keeps the expression as text.
                            var parameterAssignment = new VariableAssignmentData(inputParameter, Convert.ToString(parameterMapping.Key));
                            parameterAssignments.Add(parameterAssignment);
                        }
                    }
                }
            }

            // The handler is attached to the new collection before it is published, so later adds
            // and removes on it are observed.
            AutoCleanupAction(() => { parameterAssignments.CollectionChanged += ParameterMappings_CollectionChanged; }, () => { parameterAssignments.CollectionChanged -= ParameterMappings_CollectionChanged; });
            ParameterMappings = parameterAssignments;

            #endregion

        }

        /// <summary>
        /// Any add or remove refreshes AreParametersAvailable, dirties the node, and re-evaluates
        /// the commit command, which requires at least one mapping.
        /// </summary>
        private void ParameterMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            #region Implementation

            OnPropertyChanged(nameof(AreParametersAvailable));
            MarkDirty();
            AddUpdateParameterCommand.RaiseCanExecuteChanged();

            #endregion

        }

        /// <summary>
        /// Only these three selections affect node validity here. Changes to the mapping list and
        /// the working parameter have their own handlers.
        /// </summary>
        private void InitializeNodeEditorViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            #region Implementation

            if (e.WasRaisedForProperty(nameof(EntityDefinition), nameof(SelectedProcessProperty), nameof(UiEventVariable)))
            {
                AddUpdateParameterCommand.RaiseCanExecuteChanged();
                MarkDirty();
            }

            #endregion

        }

        /// <summary>
        /// Edits to the working copy dirty the node even before they are saved, and re-evaluate
        /// whether the copy can be saved.
        /// </summary>
        private void CurrentParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            #region Implementation

            MarkDirty();
            AddUpdateParameterCommand.RaiseCanExecuteChanged();

            #endregion

        }

        #endregion

        #region Properties

        public DelegateCommand AddUpdateParameterCommand
        {
            get => addUpdateParameterCommand;
            private set
            {
                if (Equals(addUpdateParameterCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddUpdateParameterCommand));
                addUpdateParameterCommand = value;
                OnPropertyChanged(nameof(AddUpdateParameterCommand));
            }
        }

        public DelegateCommand<VariableAssignmentData> DeleteParameterCommand
        {
            get => deleteParameterCommand;
            private set
            {
                OnPropertyChanging(nameof(DeleteParameterCommand));
                if (Equals(DeleteParameterCommand, value))
                {
                    return;
                }

                deleteParameterCommand = value;
                OnPropertyChanged(nameof(DeleteParameterCommand));
            }
        }

        public DelegateCommand<VariableAssignmentData> EditParameterCommand
        {
            get => editParameterCommand;
            private set
            {
                OnPropertyChanging(nameof(EditParameterCommand));
                if (Equals(EditParameterCommand, value))
                {
                    return;
                }

                editParameterCommand = value;
                OnPropertyChanged(nameof(EditParameterCommand));
            }
        }

        public DelegateCommand AddButtonCommand
        {
            get => addButtonCommand;
            private set
            {
                if (Equals(addButtonCommand, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(AddButtonCommand));
                addButtonCommand = value;
                OnPropertyChanged(nameof(AddButtonCommand));
            }
        }

        /// <summary>
        /// Hides the base property with a typed view. The cast throws InvalidCastException if the
        /// base holds a node of another type.
        /// </summary>
        public new RetrieveEventParametersNode SourceNode
        {
            get => (RetrieveEventParametersNode) base.SourceNode;
            set
            {
                OnPropertyChanging(nameof(SourceNode));
                if (Equals(SourceNode, value))
                {
                    return;
                }

                base.SourceNode = value;
                OnPropertyChanged(nameof(SourceNode));
            }
        }

        /// <summary>
        /// Uses ordinal comparison, so a change in letter case counts as a change.
        /// </summary>
        public string UiEventVariable
        {
            get => uiEventVariable;
            set
            {
                if (string.Equals(uiEventVariable, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging(nameof(UiEventVariable));
                uiEventVariable = value;
                OnPropertyChanged(nameof(UiEventVariable));
            }
        }

        /// <summary>
        /// True only when the list exists and has at least one row.
        /// </summary>
        public bool AreParametersAvailable => !ParameterMappings.IsNullOrEmpty();

        public ObservableCollection<ProcessEntityDefinitionProperty> ProcessProperties
        {
            get => processProperties;
            private set
            {
                OnPropertyChanging(nameof(ProcessProperties));
                if (Equals(ProcessProperties, value))
                {
                    return;
                }

                processProperties = value;
                OnPropertyChanged(nameof(ProcessProperties));
            }
        }

        public ObservableCollection<IEntityDefinition> AvailableEntityDefinitions
        {
            get => availableEntityDefinitions;
            private set
            {
                OnPropertyChanging(nameof(AvailableEntityDefinitions));
                if (Equals(AvailableEntityDefinitions, value))
                {
                    return;
                }

                availableEntityDefinitions = value;
                OnPropertyChanged(nameof(AvailableEntityDefinitions));
            }
        }

        /// <summary>
        /// A new entity definition rebuilds the property list. SelectedProcessProperty is not
        /// cleared here.
        /// </summary>
        public IEntityDefinition EntityDefinition
        {
            get => entityDefinition;
            set
            {
                if (Equals(entityDefinition, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(EntityDefinition));
                entityDefinition = value;
                OnPropertyChanged(nameof(EntityDefinition));
                UpdateProcessProperties();
            }
        }

        /// <summary>
        /// Changing the property discards all current mappings, since the available input variables
        /// come from the new property's process definition.
        /// </summary>
        public ProcessEntityDefinitionProperty SelectedProcessProperty
        {
            get => selectedProcessProperty;
            set
            {
                if (Equals(selectedProcessProperty, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(SelectedProcessProperty));
                selectedProcessProperty = value;
                OnPropertyChanged(nameof(SelectedProcessProperty));
                UpdateParameterMappings(null);
            }
        }

        /// <summary>
        /// AreParametersAvailable is announced alongside the list because it is derived from it.
        /// </summary>
        public ObservableCollection<VariableAssignmentData> ParameterMappings
        {
            get => parameterMappings;
            private set
            {
                OnPropertyChanging(nameof(AreParametersAvailable));
                OnPropertyChanging(nameof(ParameterMappings));
                if (Equals(ParameterMappings, value))
                {
                    return;
                }

                parameterMappings = value;
                OnPropertyChanged(nameof(AreParametersAvailable));
                OnPropertyChanged(nameof(ParameterMappings));
            }
        }

        /// <summary>
        /// Reference equality is used, so a fresh copy with equal contents still counts as a change
        /// and re-raises the mode flags. All four commands are re-queried because they depend on
        /// whether a parameter is open.
        /// </summary>
        public VariableAssignmentData CurrentParameter
        {
            get => currentParameter;
            private set
            {
                if (ReferenceEquals(currentParameter, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(IsCurrentParameterAvailable));
                OnPropertyChanging(nameof(IsAddMode));
                OnPropertyChanging(nameof(IsEditMode));
                OnPropertyChanging(nameof(CurrentParameter));
                currentParameter = value;
                OnPropertyChanged(nameof(CurrentParameter));
                OnPropertyChanged(nameof(IsCurrentParameterAvailable));
                OnPropertyChanged(nameof(IsAddMode));
                OnPropertyChanged(nameof(IsEditMode));
                AddButtonCommand.RaiseCanExecuteChanged();
                EditParameterCommand.RaiseCanExecuteChanged();
                DeleteParameterCommand.RaiseCanExecuteChanged();
                AddUpdateParameterCommand.RaiseCanExecuteChanged();
                // The subscription is captured in a local, so cleanup removes it from this same
                // instance even after CurrentParameter changes.
                if (CurrentParameter != null)
                {
                    var parameter = CurrentParameter;
                    AutoCleanupAction(() => { parameter.PropertyChanged += CurrentParameter_PropertyChanged; }, () => { parameter.PropertyChanged -= CurrentParameter_PropertyChanged; });
                }
            }
        }

        /// <summary>
        /// Modes: no working copy means neither mode. A copy without an original is add mode. A
        /// copy with an original is edit mode.
        /// </summary>
        public bool IsAddMode => IsCurrentParameterAvailable && OriginalParameter == null;

        public bool IsEditMode => IsCurrentParameterAvailable && OriginalParameter != null;

        public bool IsCurrentParameterAvailable => CurrentParameter != null;

        public VariableAssignmentData OriginalParameter
        {
            get => originalParameter;
            set
            {
                if (Equals(originalParameter, value))
                {
                    return;
                }

                OnPropertyChanging(nameof(IsAddMode));
                OnPropertyChanging(nameof(IsEditMode));
                OnPropertyChanging(nameof(OriginalParameter));
                originalParameter = value;
                OnPropertyChanged(nameof(IsAddMode));
                OnPropertyChanged(nameof(IsEditMode));
                OnPropertyChanged(nameof(OriginalParameter));
            }
        }

        /// <summary>
        /// Set on every call of UpdateParameterMappings, and null when no property is selected.
        /// </summary>
        public IList<IVariableDefinition> AvailableParameters
        {
            get => availableParameters;
            private set
            {
                OnPropertyChanging(nameof(AvailableParameters));
                if (Equals(AvailableParameters, value))
                {
                    return;
                }

                availableParameters = value;
                OnPropertyChanged(nameof(AvailableParameters));
            }
        }

        #endregion

    }
}
