/*
 * Edits a bound list of process variables as a master-detail form: ProcessInputOutputVariables is
 * the source list, and InputVariables and OutputVariables are name-sorted views of it that are
 * rebuilt when the source is replaced, changed through this control, or refreshed. Add and edit
 * put the control into one of two modes and place a working variable in CurrentVariable;
 * AddUpdateCommand then either appends it or copies it onto the listed variable with the same Id,
 * and ClearCommand drops it. Mode changes recompute CanModifyCurrentVariable and requery the add,
 * edit and delete commands, and each property change on CurrentVariable requeries the externally
 * supplied PerformUpdateCommand. Ordinary variables need unique names, dynamic ones unique
 * name-provider Ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor
{
    /// <summary>
    /// Interaction logic for ProcessInputOutputVariablesEditor.xaml
    /// </summary>
    public partial class ProcessInputOutputVariablesEditor : UserControl
    {
        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand", typeof(DelegateCommand), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty AddUpdateCommandProperty = DependencyProperty.Register("AddUpdateCommand", typeof(DelegateCommand), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty AllowDynamicVariablesProperty = DependencyProperty.Register("AllowDynamicVariables", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(false));
        public static readonly DependencyProperty AllowUiParametersProperty = DependencyProperty.Register("AllowUiParameters", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(false));
        public static readonly DependencyProperty AllowInputsProperty = DependencyProperty.Register("AllowInputs", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowListsProperty = DependencyProperty.Register("AllowLists", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowOutputsProperty = DependencyProperty.Register("AllowOutputs", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(true));
        public static readonly DependencyProperty CanModifyCurrentVariableProperty = CanModifyCurrentVariablePropertyKey.DependencyProperty;
        public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register("ClearCommand", typeof(DelegateCommand), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty RefreshVariablesCommandProperty = DependencyProperty.Register("RefreshVariablesCommand", typeof(DelegateCommand), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        /// <summary>
        /// The change callback moves the PropertyChanged subscription from the old working variable
        /// to the new one.
        /// </summary>
        public static readonly DependencyProperty CurrentVariableProperty = DependencyProperty.Register("CurrentVariable", typeof(ProcessVariableData), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(null, OnCurrentVariableChanged));
        public static readonly DependencyProperty DataTypeProvidersProperty = DependencyProperty.Register("DataTypeProviders", typeof(IEnumerable<IDynamicPropertyDetailProvider>), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DeleteVariableDataCommandProperty = DependencyProperty.Register("DeleteVariableDataCommand", typeof(DelegateCommand<ProcessVariableData>), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty EditVariableDataCommandProperty = DependencyProperty.Register("EditVariableDataCommand", typeof(DelegateCommand<ProcessVariableData>), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        /// <summary>
        /// Both mode flags share one callback, so setting either recomputes
        /// CanModifyCurrentVariable from the pair.
        /// </summary>
        public static readonly DependencyProperty InAddModeProperty = DependencyProperty.Register("InAddMode", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(false, OnModeChanged));
        public static readonly DependencyProperty InEditModeProperty = DependencyProperty.Register("InEditMode", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(false, OnModeChanged));
        public static readonly DependencyProperty IsAddEnabledProperty = DependencyProperty.Register("IsAddEnabled", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(true, OnIsAddEnabledChanged));
        public static readonly DependencyProperty OperatingContextProperty = DependencyProperty.Register("OperatingContext", typeof(IOperatingContext), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(null));
        public static readonly DependencyProperty PerformUpdateCommandProperty = DependencyProperty.Register("PerformUpdateCommand", typeof(DelegateCommand), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        /// <summary>
        /// Replacing the whole list rebuilds both filtered views; changes made to the list's
        /// contents from outside this control appear only after RefreshVariablesCommand or one of
        /// this control's own edits.
        /// </summary>
        public static readonly DependencyProperty ProcessInputOutputVariablesProperty = DependencyProperty.Register("ProcessInputOutputVariables", typeof(ObservableCollection<ProcessVariableData>), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(OnProcessInputOutputVariablesChanged));
        public static readonly DependencyProperty PropertyNameProvidersProperty = DependencyProperty.Register("PropertyNameProviders", typeof(IEnumerable<IDynamicPropertyDetailProvider>), typeof(ProcessInputOutputVariablesEditor), new UIPropertyMetadata(null));
        public static readonly DependencyProperty TypeDefinitionFilterProperty = DependencyProperty.Register("TypeDefinitionFilter", typeof(ICollectionFilter<ITypeDefinition>), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata(null));
        private static DependencyPropertyKey canModifyCurrentVariablePropertyKey;

        private ObservableCollection<ProcessVariableData> inputVariables;
        private ObservableCollection<ProcessVariableData> outputVariables;
        private ObservableCollection<VariableTypeDescription> variableTypeDescriptions;

        private static DependencyPropertyKey CanModifyCurrentVariablePropertyKey
            => canModifyCurrentVariablePropertyKey ?? (canModifyCurrentVariablePropertyKey = DependencyProperty.RegisterReadOnly("CanModifyCurrentVariable", typeof(bool), typeof(ProcessInputOutputVariablesEditor), new PropertyMetadata()));

        public DelegateCommand<ProcessVariableData> DeleteVariableDataCommand
        {
            get { return (DelegateCommand<ProcessVariableData>)GetValue(DeleteVariableDataCommandProperty); }
            set { SetValue(DeleteVariableDataCommandProperty, value); }
        }

        public DelegateCommand<ProcessVariableData> EditVariableDataCommand
        {
            get { return (DelegateCommand<ProcessVariableData>)GetValue(EditVariableDataCommandProperty); }
            set { SetValue(EditVariableDataCommandProperty, value); }
        }

        public DelegateCommand AddCommand
        {
            get { return (DelegateCommand)GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }

        public DelegateCommand AddUpdateCommand
        {
            get { return (DelegateCommand)GetValue(AddUpdateCommandProperty); }
            set { SetValue(AddUpdateCommandProperty, value); }
        }

        public DelegateCommand ClearCommand
        {
            get { return (DelegateCommand)GetValue(ClearCommandProperty); }
            set { SetValue(ClearCommandProperty, value); }
        }

        public DelegateCommand RefreshVariablesCommand
        {
            get { return (DelegateCommand)GetValue(RefreshVariablesCommandProperty); }
            set { SetValue(RefreshVariablesCommandProperty, value); }
        }

        public DelegateCommand PerformUpdateCommand
        {
            get { return (DelegateCommand)GetValue(PerformUpdateCommandProperty); }
            set { SetValue(PerformUpdateCommandProperty, value); }
        }

        public bool AllowInputs
        {
            get { return (bool)GetValue(AllowInputsProperty); }
            set { SetValue(AllowInputsProperty, value); }
        }

        public bool AllowOutputs
        {
            get { return (bool)GetValue(AllowOutputsProperty); }
            set { SetValue(AllowOutputsProperty, value); }
        }

        public bool IsAddEnabled
        {
            get { return (bool)GetValue(IsAddEnabledProperty); }
            set { SetValue(IsAddEnabledProperty, value); }
        }

        public ObservableCollection<ProcessVariableData> ProcessInputOutputVariables
        {
            get { return (ObservableCollection<ProcessVariableData>)GetValue(ProcessInputOutputVariablesProperty); }
            set { SetValue(ProcessInputOutputVariablesProperty, value); }
        }

        /// <summary>
        /// Created once and then only cleared and refilled, so bindings to it keep the same
        /// collection instance.
        /// </summary>
        public ObservableCollection<ProcessVariableData> InputVariables => inputVariables ?? (inputVariables = new ObservableCollection<ProcessVariableData>());

        /// <summary>
        /// Reads the source list directly, so it needs ProcessInputOutputVariables to be set.
        /// </summary>
        public bool HasInputOutputs => ProcessInputOutputVariables.Any(variable => variable.IsInputOutput);

        public ObservableCollection<ProcessVariableData> OutputVariables => outputVariables ?? (outputVariables = new ObservableCollection<ProcessVariableData>());

        public bool InAddMode
        {
            get { return (bool)GetValue(InAddModeProperty); }
            set { SetValue(InAddModeProperty, value); }
        }

        public bool AllowDynamicVariables
        {
            get { return (bool)GetValue(AllowDynamicVariablesProperty); }
            set { SetValue(AllowDynamicVariablesProperty, value); }
        }

        public bool AllowUiParameters
        {
            get { return (bool)GetValue(AllowUiParametersProperty); }
            set { SetValue(AllowUiParametersProperty, value); }
        }

        public bool InEditMode
        {
            get { return (bool)GetValue(InEditModeProperty); }
            set { SetValue(InEditModeProperty, value); }
        }

        /// <summary>
        /// Public read, private write through the read-only key; only OnModeChanged sets it, to
        /// true while adding or editing.
        /// </summary>
        public bool CanModifyCurrentVariable
        {
            get { return (bool)GetValue(CanModifyCurrentVariableProperty); }
            private set { SetValue(CanModifyCurrentVariablePropertyKey, value); }
        }

        /// <summary>
        /// Filled once by BuildVariableTypeDescriptions when the control first loads.
        /// </summary>
        public ObservableCollection<VariableTypeDescription> VariableTypeDescriptions => variableTypeDescriptions ?? (variableTypeDescriptions = new ObservableCollection<VariableTypeDescription>());


        public ProcessVariableData CurrentVariable
        {
            get { return (ProcessVariableData)GetValue(CurrentVariableProperty); }
            set { SetValue(CurrentVariableProperty, value); }
        }


        public IOperatingContext OperatingContext
        {
            get { return (IOperatingContext)GetValue(OperatingContextProperty); }
            set { SetValue(OperatingContextProperty, value); }
        }

        public ICollectionFilter<ITypeDefinition> TypeDefinitionFilter
        {
            get { return (ICollectionFilter<ITypeDefinition>)GetValue(TypeDefinitionFilterProperty); }
            set { SetValue(TypeDefinitionFilterProperty, value); }
        }

        public IEnumerable<IDynamicPropertyDetailProvider> PropertyNameProviders
        {
            get { return (IEnumerable<IDynamicPropertyDetailProvider>)GetValue(PropertyNameProvidersProperty); }
            set { SetValue(PropertyNameProvidersProperty, value); }
        }

        public IEnumerable<IDynamicPropertyDetailProvider> DataTypeProviders
        {
            get { return (IEnumerable<IDynamicPropertyDetailProvider>)GetValue(DataTypeProvidersProperty); }
            set { SetValue(DataTypeProvidersProperty, value); }
        }

        public bool AllowLists
        {
            get { return (bool)GetValue(AllowListsProperty); }
            set { SetValue(AllowListsProperty, value); }
        }


        /// <summary>
        /// Add, edit and delete commands are created here because OnModeChanged requeries them
        /// without null checks; the add/update, clear and refresh commands are created only in
        /// OnLoaded and are null until then.
        /// </summary>
        public ProcessInputOutputVariablesEditor()
        {
            InitializeComponent();

            AddCommand = new DelegateCommand(OnAdd, CanAdd);
            EditVariableDataCommand = new DelegateCommand<ProcessVariableData>(OnEditVariableData, CanEditVariableData);
            DeleteVariableDataCommand = new DelegateCommand<ProcessVariableData>(OnDeleteVariableData, CanDeleteVariableData);

            Loaded += OnLoaded;
        }


        /// <summary>
        /// Passing InputOutput makes ReBuildVariableCollection rebuild both the input and the
        /// output view.
        /// </summary>
        private static void OnProcessInputOutputVariablesChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
            => ((ProcessInputOutputVariablesEditor)o).ReBuildVariableCollection(VariableType.InputOutput);


        /// <summary>
        /// The property check only guards the cast; this callback is registered for CurrentVariable
        /// alone.
        /// </summary>
        private static void OnCurrentVariableChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            if (@as.Property == CurrentVariableProperty)
            {
                var pi = (ProcessInputOutputVariablesEditor)o;

                // Detaches the handler added below from the variable that was replaced. This
                // keeps a dropped variable from going on to raise
                // PerformUpdateCommand.
                if (@as.OldValue != null)
                {
                    ((ProcessVariableData)@as.OldValue).PropertyChanged -= pi.OnCurrentVariablePropertyChanged;
                }

                // Subscribing to the new working variable lets each edit to its fields requery
                // PerformUpdateCommand through OnCurrentVariablePropertyChanged.
                if (@as.NewValue != null)
                {
                    ((ProcessVariableData)@as.NewValue).PropertyChanged += pi.OnCurrentVariablePropertyChanged;
                }

                // PerformUpdateCommand is never assigned in this class, so it is whatever the
                // owner supplies and may be null.
                if (pi.PerformUpdateCommand != null)
                {
                    pi.PerformUpdateCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Raised for every property of the working variable, so the owner's command can
        /// re-evaluate as the user types.
        /// </summary>
        private void OnCurrentVariablePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (PerformUpdateCommand != null) PerformUpdateCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// OnAdd, OnEditVariableData, OnAddUpdate and OnClear each set both flags, so this runs
        /// twice per call; the second run sees the final pair.
        /// </summary>
        private static void OnModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            if (@as.Property == InAddModeProperty || @as.Property == InEditModeProperty)
            {
                var pi = (ProcessInputOutputVariablesEditor)o;

                // Example: after OnAdd sets InAddMode true and InEditMode false, this yields true;
                // after OnAddUpdate clears both it yields false.
                pi.CanModifyCurrentVariable = pi.InAddMode || pi.InEditMode;

                // Edit, delete and add all require neither mode to be active, so any mode change
                // can flip their availability.
                pi.EditVariableDataCommand.RaiseCanExecuteChanged();
                pi.DeleteVariableDataCommand.RaiseCanExecuteChanged();
                pi.AddCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// CanAdd reads IsAddEnabled, so the add command must be requeried when it changes.
        /// </summary>
        private static void OnIsAddEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as)
        {
            if (@as.Property == IsAddEnabledProperty)
            {
                ((ProcessInputOutputVariablesEditor)o).AddCommand.RaiseCanExecuteChanged();
            }
        }


        /// <summary>
        /// Clears and refills one view in place from the source list; InputOutput recurses once for
        /// Input and once for Output.
        /// </summary>
        private void ReBuildVariableCollection(VariableType variableType)
        {
            Guard.State(variableType != VariableType.Input && variableType != VariableType.Output && variableType != VariableType.InputOutput, "invalid variable type");

            if (variableType == VariableType.InputOutput)
            {
                ReBuildVariableCollection(VariableType.Input);
                ReBuildVariableCollection(VariableType.Output);
                return;
            }

            // Any type other than Input that gets past the guard fills the output view.
            var target = variableType == VariableType.Input
                       ? InputVariables
                       : OutputVariables;

            target.Clear();

            // A variable passes when HasAnyFlag matches it against the requested type or
            // InputOutput, so an input/output variable lands in both views; each view is ordered
            // by VariableName.
            target.AddRange(ProcessInputOutputVariables.Where(variable => variable.VariableType.HasAnyFlag(variableType, VariableType.InputOutput)).OrderBy(variable => variable.VariableName));
        }

        /// <summary>
        /// Order in the list is Input/Output, then Output, then Input. Example: AllowInputs true
        /// and AllowOutputs false gives only the "Input" entry.
        /// </summary>
        private void BuildVariableTypeDescriptions()
        {
            VariableTypeDescriptions.Clear();

            // The combined choice appears only when both directions are allowed.
            if (AllowInputs && AllowOutputs)
            {
                VariableTypeDescriptions.Add(new VariableTypeDescription(VariableType.InputOutput, "Input/Output"));
            }

            if (AllowOutputs)
            {
                VariableTypeDescriptions.Add(new VariableTypeDescription(VariableType.Output, "Output"));
            }

            if (AllowInputs)
            {
                VariableTypeDescriptions.Add(new VariableTypeDescription(VariableType.Input, "Input"));
            }
        }


        /// <summary>
        /// Runs once: the handler removes itself, so AllowInputs and AllowOutputs are read only at
        /// first load and later changes do not rebuild the type choices.
        /// </summary>
        private void OnLoaded(object o, EventArgs @as)
        {
            AddUpdateCommand = new DelegateCommand(OnAddUpdate, CanAddUpdate);
            ClearCommand = new DelegateCommand(OnClear);
            RefreshVariablesCommand = new DelegateCommand(OnRefreshVariables);

            BuildVariableTypeDescriptions();

            Loaded -= OnLoaded;
        }


        /// <summary>
        /// Asks TypeDefinitionService for the declarable data types of the current
        /// OperatingContext, then narrows them with TypeDefinitionFilter when one is set.
        /// </summary>
        private IEnumerable<ITypeDefinition> RetrieveDataTypes()
        {
            var types = TypeDefinitionService.Current.RetrieveDeclarableDataTypes(OperatingContext);

            return TypeDefinitionFilter != null
                 ? types.Filter().Using(TypeDefinitionFilter)
                 : types;
        }


        /// <summary>
        /// Dynamic variables are checked for unique name providers, ordinary ones for unique names.
        /// </summary>
        private bool CanAddUpdateVariableWhileSaved()
        {
            if (CurrentVariable.IsDynamic)
                return CanAddUpdateVariableWithProviders();

            return CanAddUpdateVariable();
        }

        /// <summary>
        /// In add mode any existing variable with the same name blocks the add. In edit mode the
        /// variable with the working copy's Id is skipped. Example: editing Id 5 named "Count" and
        /// keeping the name passes, while renaming it to "Total" when Id 7 already holds "Total"
        /// fails.
        /// </summary>
        private bool CanAddUpdateVariable()
        {
            if (InAddMode && InAddMode && ProcessInputOutputVariables.Any(variable => variable.VariableName == CurrentVariable.VariableName))
            {
                return false;
            }

            if (InEditMode && InEditMode && ProcessInputOutputVariables.Any(variable => variable.Id != CurrentVariable.Id && variable.VariableName == CurrentVariable.VariableName))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Same rule as CanAddUpdateVariable, but two dynamic variables clash when their
        /// VariableNameProvider Ids match, whatever their names.
        /// </summary>
        private bool CanAddUpdateVariableWithProviders()
        {
            if (InAddMode && InAddMode && ProcessInputOutputVariables.Any(variable => variable.IsDynamic && variable.VariableNameProvider.Id == CurrentVariable.VariableNameProvider.Id))
            {
                return false;
            }

            if (InEditMode && InEditMode && ProcessInputOutputVariables.Any(variable => variable.Id != CurrentVariable.Id && variable.IsDynamic && variable.VariableNameProvider.Id == CurrentVariable.VariableNameProvider.Id))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Dynamic variables need both providers; ordinary ones need a non-empty name and an
        /// effective data type.
        /// </summary>
        private bool HasMinimumDataForAdd()
        {
            return CurrentVariable.IsDynamic
                 ? MinimumDataForAdd_Dynamic()
                 : MinimumDataForAdd_Static();
        }

        private bool MinimumDataForAdd_Static()
        {
            return !string.IsNullOrEmpty(CurrentVariable.VariableName) && CurrentVariable.EffectiveDataType != null;
        }

        private bool MinimumDataForAdd_Dynamic()
        {
            return CurrentVariable.VariableNameProvider != null && CurrentVariable.DataTypeProvider != null;
        }


        /// <summary>
        /// Adding is offered only when enabled and no add or edit is already in progress.
        /// </summary>
        private bool CanAdd()
        {
            return IsAddEnabled && !InAddMode && !InEditMode;
        }

        /// <summary>
        /// Setting the modes first requeries the commands, so edit, delete and add turn off before
        /// the new working variable appears.
        /// </summary>
        private void OnAdd()
        {
            InAddMode = true;
            InEditMode = false;

            var types = RetrieveDataTypes();

            // The new variable defaults to Input when inputs are allowed, otherwise to Output.
            CurrentVariable = new ProcessVariableData(types, null)
            {
                VariableType = AllowInputs ? VariableType.Input : VariableType.Output
            };
        }


        /// <summary>
        /// With IsAddEnabled false, adds are refused but an edit in progress can still be saved.
        /// </summary>
        private bool CanAddUpdate()
        {
            if (CurrentVariable == null)
                return true;

            if (!IsAddEnabled && InAddMode)
                return false;

            // With no list there is nothing to add to. With an empty list there can be no
            // duplicate, so the duplicate check is skipped.
            return HasMinimumDataForAdd() && ProcessInputOutputVariables != null
                    && (ProcessInputOutputVariables.IsNullOrEmpty() || CanAddUpdateVariableWhileSaved());
        }

        /// <summary>
        /// In edit mode the working copy's values are written onto each listed variable with the
        /// same Id; in add mode the working variable itself is appended.
        /// </summary>
        private void OnAddUpdate()
        {
            if (InEditMode)
            {
                foreach (var variable in ProcessInputOutputVariables.Where(variable => variable.Id == CurrentVariable.Id))
                {
                    variable.UpdateFrom(CurrentVariable);
                    ReBuildVariableCollection(VariableType.InputOutput);
                }
            }
            else if (InAddMode)
            {
                // Only the view for the new variable's type is rebuilt; InputOutput rebuilds both.
                ProcessInputOutputVariables.Add(CurrentVariable);

                ReBuildVariableCollection(CurrentVariable.VariableType);
            }

            // Leaving both modes and setting CurrentVariable to null requeries the commands and
            // detaches the PropertyChanged handler from the working variable.
            InEditMode = false;
            InAddMode = false;
            CurrentVariable = null;
        }


        /// <summary>
        /// The form works on what Clone returns rather than on the listed item, so changes reach
        /// the list only through UpdateFrom in OnAddUpdate, and OnClear leaves the listed item as
        /// it was.
        /// </summary>
        private void OnEditVariableData(ProcessVariableData o)
        {
            InEditMode = true;
            InAddMode = false;
            CurrentVariable = (ProcessVariableData)o.Clone();
        }

        private bool CanEditVariableData(ProcessVariableData o) => !InAddMode && !InEditMode;


        /// <summary>
        /// Removes the given instance from the source list, then rebuilds both views, since it may
        /// have appeared in either or both.
        /// </summary>
        private void OnDeleteVariableData(ProcessVariableData o)
        {
            ProcessInputOutputVariables.Remove(o);

            ReBuildVariableCollection(VariableType.InputOutput);
        }

        private bool CanDeleteVariableData(ProcessVariableData o) => !InAddMode && !InEditMode;


        /// <summary>
        /// Leaves both modes and drops the working variable without writing anything to the list.
        /// </summary>
        private void OnClear()
        {
            InAddMode = false;
            InEditMode = false;
            CurrentVariable = null;
        }

        /// <summary>
        /// Rebuilds both views from the source list, picking up changes made to it outside this
        /// control.
        /// </summary>
        private void OnRefreshVariables() => ReBuildVariableCollection(VariableType.InputOutput);
    }
}
