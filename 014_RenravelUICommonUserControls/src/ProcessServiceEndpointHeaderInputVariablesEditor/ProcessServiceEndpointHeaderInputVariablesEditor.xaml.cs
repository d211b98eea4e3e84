/*
 * Edits a list of header input variables picked from a pool of available process variables, with
 * an add mode, an edit mode and delete. Items are collected in a private working list that is
 * copied from ProcessHeaderInputVariables once on load and written back to it after every commit
 * or delete. The InAddMode and InEditMode flags drive the state: changing either recomputes
 * CanModifyCurrentVariable and re-evaluates whether add, edit and delete may run, so only one
 * operation is open at a time. Picking a variable goes through SelectedVariable, which clones it
 * into CurrentVariable; edits apply to that clone until the externally supplied add/update command
 * commits it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Prism.Commands;

namespace Renravel.UI.Common.UserControls.ProcessServiceEndpointHeaderInputVariablesEditor
{
    /// <summary>
    /// Interaction logic for ProcessServiceEndpointHeaderInputVariablesEditor.xaml
    /// </summary>
    public partial class ProcessServiceEndpointHeaderInputVariablesEditor : UserControl
    {
        /// <summary>
        /// Both mode flags share one change callback, which keeps CanModifyCurrentVariable and the
        /// add, edit and delete commands in step with the current mode.
        /// </summary>
        public static readonly DependencyProperty InAddModeProperty = DependencyProperty.Register("InAddMode",
            typeof(bool), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new PropertyMetadata(false, HeaderInputVariablesPropertyChanged));

        public static readonly DependencyProperty InEditModeProperty = DependencyProperty.Register("InEditMode",
            typeof(bool), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new PropertyMetadata(false, HeaderInputVariablesPropertyChanged));

        public static readonly DependencyProperty DeleteVariableDataCommandProperty = DependencyProperty.Register(
            "DeleteVariableDataCommand",
            typeof(DelegateCommand<ProcessVariableData>),
            typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty EditVariableDataCommandProperty = DependencyProperty.Register(
            "EditVariableDataCommand",
            typeof(DelegateCommand<ProcessVariableData>),
            typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register("AddCommand",
            typeof(DelegateCommand), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty AddUpdateCommandProperty = DependencyProperty.Register(
            "AddUpdateCommand",
            typeof(DelegateCommand),
            typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new UIPropertyMetadata(null));

        /// <summary>
        /// The change callback moves a PropertyChanged subscription from the old variable to the
        /// new one, so edits to individual fields can re-enable the commit command.
        /// </summary>
        public static readonly DependencyProperty CurrentVariableProperty = DependencyProperty.Register(
            "CurrentVariable", typeof(ProcessVariableData),
            typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new PropertyMetadata(null, CurrentVariablePropertyChanged));

        /// <summary>
        /// Setting a non-null value copies a clone into CurrentVariable, so the selected item is
        /// never edited in place.
        /// </summary>
        public static readonly DependencyProperty SelectedVariableProperty = DependencyProperty.Register(
            "SelectedVariable",
            typeof(ProcessVariableData), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new PropertyMetadata(null, SelectedVariablePropertyChanged));

        public static readonly DependencyProperty UpdateVariableProperty = DependencyProperty.Register("UpdateVariable",
            typeof(ProcessVariableData), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ClearCommandProperty = DependencyProperty.Register("ClearCommand",
            typeof(DelegateCommand), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new UIPropertyMetadata(null));

        public static readonly DependencyProperty AddUpdateHeaderInputButtonCommandProperty =
            DependencyProperty.Register("AddUpdateHeaderInputButtonCommand",
                typeof(DelegateCommand), typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty IsAddEnabledProperty = DependencyProperty.Register("IsAddEnabled",
            typeof(bool),
            typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
            new UIPropertyMetadata(true, IsAddEnabledPropertyChanged));

        /// <summary>
        /// Registered without a default value, so the property stays null until bound; CanAdd and
        /// CanEditVariableData treat null the same as an empty pool.
        /// </summary>
        public static readonly DependencyProperty AvailableProcessInputVariablesProperty =
            DependencyProperty.Register("AvailableProcessInputVariables",
                typeof(ObservableCollection<ProcessVariableData>),
                typeof(ProcessServiceEndpointHeaderInputVariablesEditor),
                new PropertyMetadata(AvailableVariableDataPropertyChanged));

        public static readonly DependencyProperty ProcessHeaderInputVariablesProperty = DependencyProperty.Register(
            "ProcessHeaderInputVariables",
            typeof(ObservableCollection<ProcessVariableData>),
            typeof(ProcessServiceEndpointHeaderInputVariablesEditor));

        /// <summary>
        /// This initializer runs before the key field below would get an initializer, so the key is
        /// created lazily by the getter rather than by field order.
        /// </summary>
        public static readonly DependencyProperty CanModifyCurrentVariableProperty =
            CanModifyCurrentVariablePropertyKey.DependencyProperty;

        private static DependencyPropertyKey _canModifyCurrentVariablePropertyKey;

        /// <summary>
        /// Registers the read-only property on first access and caches the key; only this class can
        /// set the value, through the private setter of CanModifyCurrentVariable.
        /// </summary>
        private static DependencyPropertyKey CanModifyCurrentVariablePropertyKey =>
            _canModifyCurrentVariablePropertyKey ?? (_canModifyCurrentVariablePropertyKey =
                DependencyProperty.RegisterReadOnly("CanModifyCurrentVariable", typeof(bool),
                    typeof(ProcessServiceEndpointHeaderInputVariablesEditor), new PropertyMetadata()));

        /// <summary>
        /// Working copy of the header variables; add, edit and delete change this list and then
        /// publish it to ProcessHeaderInputVariables.
        /// </summary>
        private ObservableCollection<ProcessVariableData> _headerInputVariables;

        public ProcessServiceEndpointHeaderInputVariablesEditor()
        {
            InitializeComponent();
            // These three commands are created here and not on load, so the mode and pool change
            // callbacks can call RaiseCanExecuteChanged on them afterwards.
            AddCommand = new DelegateCommand(AddVariable, CanAdd);
            EditVariableDataCommand =
                new DelegateCommand<ProcessVariableData>(EditVariableData, CanEditVariableData);
            DeleteVariableDataCommand =
                new DelegateCommand<ProcessVariableData>(DeleteVariableData, CanDeleteVariableData);
            // AddUpdateCommand, ClearCommand and the initial list are set up once the control is
            // loaded.
            Loaded += OnLoaded;
        }

        #region Dependency Properties

        public DelegateCommand<ProcessVariableData> DeleteVariableDataCommand
        {
            get => (DelegateCommand<ProcessVariableData>)GetValue(DeleteVariableDataCommandProperty);
            set => SetValue(DeleteVariableDataCommandProperty, value);
        }

        public DelegateCommand<ProcessVariableData> EditVariableDataCommand
        {
            get => (DelegateCommand<ProcessVariableData>)GetValue(EditVariableDataCommandProperty);
            set => SetValue(EditVariableDataCommandProperty, value);
        }

        public DelegateCommand AddCommand
        {
            get => (DelegateCommand)GetValue(AddCommandProperty);
            set => SetValue(AddCommandProperty, value);
        }

        public DelegateCommand AddUpdateHeaderInputButtonCommand
        {
            get => (DelegateCommand)GetValue(AddUpdateHeaderInputButtonCommandProperty);
            set => SetValue(AddUpdateHeaderInputButtonCommandProperty, value);
        }

        public DelegateCommand AddUpdateCommand
        {
            get => (DelegateCommand)GetValue(AddUpdateCommandProperty);
            set => SetValue(AddUpdateCommandProperty, value);
        }

        /// <summary>
        /// Created on first access and kept for the lifetime of the control.
        /// </summary>
        public ObservableCollection<ProcessVariableData> HeaderInputVariables =>
            _headerInputVariables ?? (_headerInputVariables = new ObservableCollection<ProcessVariableData>());

        public ObservableCollection<ProcessVariableData> ProcessHeaderInputVariables
        {
            get => (ObservableCollection<ProcessVariableData>)GetValue(ProcessHeaderInputVariablesProperty);
            set => SetValue(ProcessHeaderInputVariablesProperty, value);
        }

        public bool InAddMode
        {
            get => (bool)GetValue(InAddModeProperty);
            set => SetValue(InAddModeProperty, value);
        }

        public bool InEditMode
        {
            get => (bool)GetValue(InEditModeProperty);
            set => SetValue(InEditModeProperty, value);
        }

        public ProcessVariableData CurrentVariable
        {
            get => (ProcessVariableData)GetValue(CurrentVariableProperty);
            set => SetValue(CurrentVariableProperty, value);
        }

        public ProcessVariableData SelectedVariable
        {
            get => (ProcessVariableData)GetValue(SelectedVariableProperty);
            set => SetValue(SelectedVariableProperty, value);
        }

        public ProcessVariableData UpdateVariable
        {
            get => (ProcessVariableData)GetValue(UpdateVariableProperty);
            set => SetValue(UpdateVariableProperty, value);
        }

        public DelegateCommand ClearCommand
        {
            get => (DelegateCommand)GetValue(ClearCommandProperty);
            set => SetValue(ClearCommandProperty, value);
        }

        public bool IsAddEnabled
        {
            get => (bool)GetValue(IsAddEnabledProperty);
            set => SetValue(IsAddEnabledProperty, value);
        }

        public ObservableCollection<ProcessVariableData> AvailableProcessInputVariables
        {
            get => (ObservableCollection<ProcessVariableData>)GetValue(AvailableProcessInputVariablesProperty);
            set => SetValue(AvailableProcessInputVariablesProperty, value);
        }

        /// <summary>
        /// Becomes true when either InAddMode or InEditMode is true, and false once both are
        /// cleared.
        /// </summary>
        public bool CanModifyCurrentVariable
        {
            get => (bool)GetValue(CanModifyCurrentVariableProperty);
            private set => SetValue(CanModifyCurrentVariablePropertyKey, value);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// A new pool can make add and edit available or unavailable, for example when it goes from
        /// empty to holding one item.
        /// </summary>
        private static void AvailableVariableDataPropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs args)
        {
            var editor = (ProcessServiceEndpointHeaderInputVariablesEditor)o;
            editor.EditVariableDataCommand.RaiseCanExecuteChanged();
            editor.AddCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The check on the property lets the handler ignore any other property routed to it.
        /// </summary>
        private static void CurrentVariablePropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs args)
        {
            if (args.Property != CurrentVariableProperty)
            {
                return;
            }

            var me = (ProcessServiceEndpointHeaderInputVariablesEditor)o;

            // Detaching the handler added below from the outgoing variable stops it from still
            // raising CanExecuteChanged on the add/update command after it is replaced.
            if (args.OldValue != null)
            {
                ((ProcessVariableData)args.OldValue).PropertyChanged -= me.OnCurrentVariablePropertyChanged;
            }
            if (args.NewValue != null)
            {
                ((ProcessVariableData)args.NewValue).PropertyChanged += me.OnCurrentVariablePropertyChanged;
            }

            // The commit command is supplied from outside and may not be set yet, so it is only
            // refreshed when present.
            if (me.AddUpdateHeaderInputButtonCommand != null)
            {
                me.AddUpdateHeaderInputButtonCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Any field change on the current variable may change whether the externally supplied
        /// commit command can run.
        /// </summary>
        private void OnCurrentVariablePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (AddUpdateHeaderInputButtonCommand != null)
            {
                AddUpdateHeaderInputButtonCommand.RaiseCanExecuteChanged();
            }
        }

        private static void SelectedVariablePropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs args)
        {
            if (args.Property != SelectedVariableProperty)
            {
                return;
            }
            var me = (ProcessServiceEndpointHeaderInputVariablesEditor)o;
            // Clearing the selection leaves CurrentVariable as it is; commit and clear set
            // CurrentVariable to null before they clear the selection.
            if (me.SelectedVariable != null)
            {
                me.CurrentVariable = (ProcessVariableData)me.SelectedVariable.Clone();
            }
        }

        private static void IsAddEnabledPropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs args)
        {
            if (args.Property != IsAddEnabledProperty)
            {
                return;
            }
            var me = (ProcessServiceEndpointHeaderInputVariablesEditor)o;
            // IsAddEnabled is one of the conditions in CanAdd.
            me.AddCommand.RaiseCanExecuteChanged();
        }

        private static void HeaderInputVariablesPropertyChanged(DependencyObject o,
            DependencyPropertyChangedEventArgs args)
        {
            // This handler is registered only for the two mode flags, so other properties return
            // here unchanged.
            if (args.Property != InAddModeProperty && args.Property != InEditModeProperty)
            {
                return;
            }

            var me = (ProcessServiceEndpointHeaderInputVariablesEditor)o;
            // Setting either flag re-evaluates all three commands: for example, entering add mode
            // makes CanAdd, CanEditVariableData and CanDeleteVariableData all return false.
            me.CanModifyCurrentVariable = me.InAddMode || me.InEditMode;
            me.EditVariableDataCommand.RaiseCanExecuteChanged();
            me.DeleteVariableDataCommand.RaiseCanExecuteChanged();
            me.AddCommand.RaiseCanExecuteChanged();
        }

        private void OnLoaded(object o, EventArgs args)
        {
            AddUpdateCommand = new DelegateCommand(AddUpdateInputItem, CanAddUpdateInputItem);
            ClearCommand = new DelegateCommand(DoClearInputItemValues);
            LoadHeaderInputVariables();
            // Unsubscribing keeps later Loaded events from creating new commands and appending the
            // same variables to the working list a second time.
            Loaded -= OnLoaded;
        }

        private void LoadHeaderInputVariables()
        {
            // When nothing is bound yet, the working list starts empty.
            if (ProcessHeaderInputVariables != null)
            {
                HeaderInputVariables.AddRange(ProcessHeaderInputVariables);
            }
        }

        private bool CanAdd()
        {
            // Add needs the external switch on, no open add or edit, and at least one available
            // variable; with IsAddEnabled true, both modes false and a pool of one item, it
            // returns true, and with an empty pool it returns false.
            return IsAddEnabled && !InAddMode && !InEditMode && AvailableProcessInputVariables != null &&
                   AvailableProcessInputVariables.Any();
        }

        private void AddVariable()
        {
            // Setting InAddMode disables add, edit and delete through the mode callback; the
            // explicit refresh then re-evaluates the commit command for the new mode.
            InAddMode = true;
            InEditMode = false;
            AddUpdateHeaderInputButtonCommand.RaiseCanExecuteChanged();
        }

        private bool CanAddUpdateInputItem()
        {
            // Commit is allowed as soon as a variable is being edited, whatever the mode.
            return CurrentVariable != null;
        }

        private void AddUpdateInputItem()
        {
            // In edit mode the entry equal to UpdateVariable is removed and the edited clone is
            // appended, so the updated entry ends up at the end of the list and not at its old
            // position.
            if (InEditMode)
            {
                HeaderInputVariables.Remove(UpdateVariable);
                HeaderInputVariables.Add(CurrentVariable);
                UpdateVariable = null;
            }
            else if (InAddMode)
            {
                HeaderInputVariables.Add(CurrentVariable);
            }
            // The list is published even when neither mode is set; then the modes are reset and
            // both variables cleared, in that order, so the cleared selection does not copy a
            // value back into CurrentVariable.
            UpdateProcessInputOutputVariables();
            InEditMode = false;
            InAddMode = false;
            CurrentVariable = null;
            SelectedVariable = null;
        }

        private bool CanEditVariableData(ProcessVariableData o)
        {
            // Unlike CanAdd, this check ignores IsAddEnabled, so editing remains possible while
            // adding is switched off, as long as the pool has items.
            return !InAddMode && !InEditMode && AvailableProcessInputVariables != null &&
                   AvailableProcessInputVariables.Any();
        }

        private void EditVariableData(ProcessVariableData o)
        {
            InEditMode = true;
            InAddMode = false;
            // UpdateVariable keeps a separate clone that marks which entry is replaced on commit;
            // setting SelectedVariable clones again into CurrentVariable, so the list entry is not
            // changed before commit.
            UpdateVariable = (ProcessVariableData)o.Clone();
            SelectedVariable = (ProcessVariableData)o.Clone();
        }

        private bool CanDeleteVariableData(ProcessVariableData o)
        {
            // Delete is blocked while an add or edit is open, so the entry being edited cannot be
            // removed under it.
            return !InAddMode && !InEditMode;
        }

        private void DeleteVariableData(ProcessVariableData o)
        {
            // The deleted variable goes back into the pool so it can be picked again.
            HeaderInputVariables.Remove(o);
            var variables = AvailableProcessInputVariables.ToObservable();
            variables.Add(o);
            // Assigning a new collection instance, rather than adding to the existing one, changes
            // the dependency property and so runs AvailableVariableDataPropertyChanged, which
            // refreshes the add and edit commands.
            AvailableProcessInputVariables = new ObservableCollection<ProcessVariableData>(variables);
            UpdateProcessInputOutputVariables();
        }

        private void UpdateProcessInputOutputVariables()
        {
            // The bound property is given the working list instance itself; after the first
            // assignment it already holds that instance, and later changes reach consumers through
            // the collection's own change notifications.
            ProcessHeaderInputVariables = HeaderInputVariables;
        }

        private void DoClearInputItemValues()
        {
            // Cancels any open add or edit without changing the list, and clears the clones it was
            // holding; clearing the modes re-enables the commands through the mode callback.
            InAddMode = false;
            InEditMode = false;
            CurrentVariable = null;
            SelectedVariable = null;
            UpdateVariable = null;
        }

        #endregion
    }
}
