/*
 * Backs a WPF editor for a list of query input variables. It keeps a private working list, copied
 * once from the bound ProcessQueryInputVariables on first load, and assigns that list back to the
 * bound property after each commit or delete. The Add and Edit commands switch the control into
 * add or edit mode. Selecting a variable puts a clone into CurrentVariable, and AddUpdate commits
 * that clone into the working list before clearing the modes and selection. Every mode change
 * recomputes CanModifyCurrentVariable and refreshes the can-execute state of the Add, Edit and
 * Delete commands.
 */
using System;
using System.Linq;
using Prism.Commands;
using Renravel.Build;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor;
using Renravel.Infrastructure;
using System.Collections.Generic;


namespace Renravel.UI.Common.UserControls.ProcessServiceEndpointQueryInputVariablesEditor {
  public partial class ProcessServiceEndpointQueryInputVariablesEditor : UserControl {

    /// <summary>
    /// Both mode properties share one change callback, so turning either flag on or off recomputes
    /// CanModifyCurrentVariable and refreshes the commands.
    /// </summary>
    public static readonly DependencyProperty InAddModeProperty =
      DependencyProperty.Register(nameof(InAddMode), typeof(bool), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new PropertyMetadata(false, OnVariableEditorModeChanged));
    public static readonly DependencyProperty InEditModeProperty =
      DependencyProperty.Register(nameof(InEditMode), typeof(bool), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new PropertyMetadata(false, OnVariableEditorModeChanged));

    /// <summary>
    /// The Delete, Edit and Add commands are dependency properties so XAML can bind to them, and
    /// the constructor creates all three.
    /// </summary>
    public static readonly DependencyProperty DeleteVariableDataCommandProperty = DependencyProperty.Register(nameof(DeleteVariableDataCommand),
      typeof(DelegateCommand<ProcessVariableData>), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new UIPropertyMetadata(null));

    public static readonly DependencyProperty EditVariableDataCommandProperty = DependencyProperty.Register(nameof(EditVariableDataCommand),
      typeof(DelegateCommand<ProcessVariableData>), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new UIPropertyMetadata(null));

    public static readonly DependencyProperty AddCommandProperty = DependencyProperty.Register(nameof(AddCommand),
      typeof(DelegateCommand), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new UIPropertyMetadata(null));

    /// <summary>
    /// Stays null until the Loaded handler creates it.
    /// </summary>
    public static readonly DependencyProperty AddUpdateCommandProperty = DependencyProperty.Register(nameof(AddUpdateCommand),
      typeof(DelegateCommand), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new UIPropertyMetadata(null));

    public DelegateCommand<ProcessVariableData> DeleteVariableDataCommand {
      get { return (DelegateCommand<ProcessVariableData>)GetValue(DeleteVariableDataCommandProperty); }
      set { SetValue(DeleteVariableDataCommandProperty, value); }
    }

    public DelegateCommand<ProcessVariableData> EditVariableDataCommand {
      get { return (DelegateCommand<ProcessVariableData>)GetValue(EditVariableDataCommandProperty); }
      set { SetValue(EditVariableDataCommandProperty, value); }
    }

    public DelegateCommand AddCommand {
      get { return (DelegateCommand)GetValue(AddCommandProperty); }
      set { SetValue(AddCommandProperty, value); }
    }

    /// <summary>
    /// The control raises CanExecuteChanged on this command only through null-conditional calls, so
    /// a null value here is tolerated.
    /// </summary>
    public DelegateCommand AddUpdateQueryInputButtonCommand {
      get { return (DelegateCommand)GetValue(AddUpdateQueryInputButtonCommandProperty); }
      set { SetValue(AddUpdateQueryInputButtonCommandProperty, value); }
    }

    public DelegateCommand AddUpdateCommand {
      get { return (DelegateCommand)GetValue(AddUpdateCommandProperty); }
      set { SetValue(AddUpdateCommandProperty, value); }
    }

    /// <summary>
    /// CurrentVariable holds the working copy being edited, and its change callback moves a
    /// PropertyChanged subscription from the old value to the new one.
    /// </summary>
    public static readonly DependencyProperty CurrentVariableProperty = DependencyProperty.Register(nameof(CurrentVariable), typeof(ProcessVariableData), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new PropertyMetadata(null, OnCurrentVariablePropertyChanged));
    /// <summary>
    /// A non-null selection is cloned into CurrentVariable, so edits never touch the list item
    /// itself.
    /// </summary>
    public static readonly DependencyProperty SelectedVariableProperty = DependencyProperty.Register(nameof(SelectedVariable), typeof(ProcessVariableData), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new PropertyMetadata(null, OnSelectedVariableChanged));
    /// <summary>
    /// In edit mode this holds a clone of the item being replaced, and OnAddUpdate removes it from
    /// the working list.
    /// </summary>
    public static readonly DependencyProperty UpdateVariableProperty = DependencyProperty.Register(nameof(UpdateVariable), typeof(ProcessVariableData), typeof(ProcessServiceEndpointQueryInputVariablesEditor), new PropertyMetadata(null));

    /// <summary>
    /// Created on first access; RefreshQueryInputVariables assigns this same instance to
    /// ProcessQueryInputVariables.
    /// </summary>
    private ObservableCollection<ProcessVariableData> _queryInputVariables;
    public ObservableCollection<ProcessVariableData> QueryInputVariables
      => _queryInputVariables ?? (_queryInputVariables = new ObservableCollection<ProcessVariableData>());

    public static readonly DependencyProperty QueryClearCommandProperty = DependencyProperty.Register(
      nameof(QueryClearCommand),
      typeof(DelegateCommand), typeof(ProcessServiceEndpointQueryInputVariablesEditor),
      new UIPropertyMetadata(null)
    );

    public static readonly DependencyProperty AddUpdateQueryInputButtonCommandProperty = DependencyProperty.Register(
      nameof(AddUpdateQueryInputButtonCommand),
      typeof(DelegateCommand), typeof(ProcessServiceEndpointQueryInputVariablesEditor),
      new UIPropertyMetadata(null)
    );

    /// <summary>
    /// Defaults to true, and each change re-evaluates AddCommand.
    /// </summary>
    public static readonly DependencyProperty IsAddEnabledProperty = DependencyProperty.Register(
      nameof(IsAddEnabled),
      typeof(bool),
      typeof(ProcessServiceEndpointQueryInputVariablesEditor),
      new UIPropertyMetadata(true, OnIsAddEnabledPropertyChanged));

    /// <summary>
    /// Add and Edit both require a non-empty list here, so any change to it re-evaluates those two
    /// commands.
    /// </summary>
    public static readonly DependencyProperty AvailableProcessInputVariablesProperty = DependencyProperty.Register(
      nameof(AvailableProcessInputVariables),
      typeof(ObservableCollection<ProcessVariableData>), typeof(ProcessServiceEndpointQueryInputVariablesEditor),
      new PropertyMetadata(OnAvailableInputVariablesChanged)
    );

    /// <summary>
    /// No default value is given, so it stays null until bound; CopyVariables skips a null value.
    /// </summary>
    public static readonly DependencyProperty ProcessQueryInputVariablesProperty = DependencyProperty.Register(
      nameof(ProcessQueryInputVariables),
      typeof(ObservableCollection<ProcessVariableData>), typeof(ProcessServiceEndpointQueryInputVariablesEditor)
    );

    public ObservableCollection<ProcessVariableData> ProcessQueryInputVariables {
      get { return (ObservableCollection<ProcessVariableData>)GetValue(ProcessQueryInputVariablesProperty); }
      set { SetValue(ProcessQueryInputVariablesProperty, value); }
    }

    public bool InAddMode {
      get { return (bool)GetValue(InAddModeProperty); }
      set { SetValue(InAddModeProperty, value); }
    }

    public bool InEditMode {
      get { return (bool)GetValue(InEditModeProperty); }
      set { SetValue(InEditModeProperty, value); }
    }

    public ProcessVariableData CurrentVariable {
      get { return (ProcessVariableData)GetValue(CurrentVariableProperty); }
      set { SetValue(CurrentVariableProperty, value); }
    }

    public ProcessVariableData SelectedVariable {
      get { return (ProcessVariableData)GetValue(SelectedVariableProperty); }
      set { SetValue(SelectedVariableProperty, value); }
    }

    public ProcessVariableData UpdateVariable {
      get { return (ProcessVariableData)GetValue(UpdateVariableProperty); }
      set { SetValue(UpdateVariableProperty, value); }
    }

    public DelegateCommand QueryClearCommand {
      get { return (DelegateCommand)GetValue(QueryClearCommandProperty); }
      set { SetValue(QueryClearCommandProperty, value); }
    }

    public bool IsAddEnabled {
      get { return (bool)GetValue(IsAddEnabledProperty); }
      set { SetValue(IsAddEnabledProperty, value); }
    }

    public ObservableCollection<ProcessVariableData> AvailableProcessInputVariables {
      get { return (ObservableCollection<ProcessVariableData>)GetValue(AvailableProcessInputVariablesProperty); }
      set { SetValue(AvailableProcessInputVariablesProperty, value); }
    }

    /// <summary>
    /// The read-only key is created on first use, and the public identifier below is taken from it.
    /// The private setter of CanModifyCurrentVariable is the only writer.
    /// </summary>
    private static DependencyPropertyKey _canModifyCurrentVariablePropertyKey;
    private static DependencyPropertyKey CanModifyCurrentVariablePropertyKey
      => _canModifyCurrentVariablePropertyKey ?? (_canModifyCurrentVariablePropertyKey = DependencyProperty
      .RegisterReadOnly(
        nameof(CanModifyCurrentVariable),
        typeof(bool),
        typeof(ProcessServiceEndpointQueryInputVariablesEditor),
        new PropertyMetadata()
      ));

    /// <summary>
    /// Only reads go through this identifier; writes need the key, which keeps the property
    /// read-only from outside.
    /// </summary>
    public static readonly DependencyProperty CanModifyCurrentVariableProperty = CanModifyCurrentVariablePropertyKey.DependencyProperty;

    public bool CanModifyCurrentVariable {
      get { return (bool)GetValue(CanModifyCurrentVariableProperty); }
      private set { SetValue(CanModifyCurrentVariablePropertyKey, value); }
    }

    /// <summary>
    /// Add, Edit and Delete exist from construction, while AddUpdate and QueryClear are created
    /// later, on Loaded.
    /// </summary>
    public ProcessServiceEndpointQueryInputVariablesEditor() {
      InitializeComponent();
      this.AddCommand = new DelegateCommand(this.OnAdd, this.CanAdd);
      this.EditVariableDataCommand = new DelegateCommand<ProcessVariableData>(this.OnEdit, this.CanEdit);
      this.DeleteVariableDataCommand = new DelegateCommand<ProcessVariableData>(this.OnDelete, this.CanDelete);

      this.Loaded += OnLoaded;
    }

    /// <summary>
    /// The handler unsubscribes itself, so the commands are built and the bound variables copied
    /// only on the first load.
    /// </summary>
    private void OnLoaded(object o, RoutedEventArgs ea) {
      this.AddUpdateCommand = new DelegateCommand(this.OnAddUpdate, this.CanAddUpdate);
      this.QueryClearCommand = new DelegateCommand(this.OnQueryClear);

      CopyVariables();
      this.Loaded -= OnLoaded;
    }

    /// <summary>
    /// Appends the bound items to the working list; when nothing is bound, the working list stays
    /// as it is.
    /// </summary>
    private void CopyVariables() {
      if (ProcessQueryInputVariables != null) {
        QueryInputVariables.AddRange(ProcessQueryInputVariables);
      }
    }

    /// <summary>
    /// A new collection reference can change whether Add and Edit are possible, so both commands
    /// are told to re-query.
    /// </summary>
    static void OnAvailableInputVariablesChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as) {
      var e = (ProcessServiceEndpointQueryInputVariablesEditor)o;
      e.EditVariableDataCommand.RaiseCanExecuteChanged();
      e.AddCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Subscribing to the new variable's PropertyChanged means that editing any field of the
    /// working copy re-evaluates the add/update button command.
    /// </summary>
    static void OnCurrentVariablePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as) {
      if (Equals(@as.Property, CurrentVariableProperty)) {
        var currentControl = (ProcessServiceEndpointQueryInputVariablesEditor)o;

        // Detach the handler added below from the outgoing variable so it no longer raises
        // CanExecuteChanged on this control.
        if (@as.OldValue != null) {
          ((ProcessVariableData)@as.OldValue).PropertyChanged -= currentControl.OnCurrentVariableChanged;
        }

        // A null new value, as after a commit or clear, leaves the control with no subscription.
        if (@as.NewValue != null) {
          ((ProcessVariableData)@as.NewValue).PropertyChanged += currentControl.OnCurrentVariableChanged;
        }

        currentControl.AddUpdateQueryInputButtonCommand?.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Forwards any property change of the current variable to the button command's can-execute
    /// check.
    /// </summary>
    void OnCurrentVariableChanged(object sender, PropertyChangedEventArgs args) => this.AddUpdateQueryInputButtonCommand?.RaiseCanExecuteChanged();

    static void OnSelectedVariableChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as) {
      if (Equals(@as.Property, SelectedVariableProperty)) {
        var currentControl = (ProcessServiceEndpointQueryInputVariablesEditor)o;

        // Clearing the selection does not clear CurrentVariable, which is why the commit and clear
        // paths null CurrentVariable themselves.
        if (currentControl.SelectedVariable != null) {
          currentControl.CurrentVariable = (ProcessVariableData)currentControl.SelectedVariable.Clone();
        }
      }
    }

    /// <summary>
    /// Turning IsAddEnabled off makes CanAdd return false, so AddCommand is refreshed.
    /// </summary>
    static void OnIsAddEnabledPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as) {
      if (Equals(@as.Property, IsAddEnabledProperty)) {
        var currentControl = (ProcessServiceEndpointQueryInputVariablesEditor)o;
        currentControl.AddCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// For example, with InAddMode true and InEditMode false, CanModifyCurrentVariable becomes
    /// true, and CanEdit and CanDelete now return false.
    /// </summary>
    static void OnVariableEditorModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs @as) {
      if (Equals(@as.Property, InAddModeProperty) || Equals(@as.Property, InEditModeProperty)) {
        var currentControl = (ProcessServiceEndpointQueryInputVariablesEditor)o;
        currentControl.CanModifyCurrentVariable = currentControl.InAddMode || currentControl.InEditMode;
        currentControl.EditVariableDataCommand.RaiseCanExecuteChanged();
        currentControl.DeleteVariableDataCommand.RaiseCanExecuteChanged();
        currentControl.AddCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Adding is possible only when enabled, in neither mode, and with at least one available input
    /// variable; an empty or null AvailableProcessInputVariables disables it.
    /// </summary>
    bool CanAdd() {
      return this.IsAddEnabled && !this.InAddMode && !this.InEditMode && this.AvailableProcessInputVariables != null && this.AvailableProcessInputVariables.Any();
    }

    /// <summary>
    /// Setting the flags fires the mode callback, which disables Add, Edit and Delete until the
    /// mode ends.
    /// </summary>
    void OnAdd() {
      this.InAddMode = true;
      this.InEditMode = false;
      this.AddUpdateQueryInputButtonCommand?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Both branches other than the first return false, so the result is simply whether
    /// CurrentVariable is non-null.
    /// </summary>
    bool CanAddUpdate() {
      if (CurrentVariable != null) {
        return true;
      } else if (!this.IsAddEnabled) {
        //add has been disabled!!!;
        return false;

      }
      return false;
    }

    /// <summary>
    /// In edit mode the old clone is removed and the edited copy appended, so an edited item moves
    /// to the end of the list.
    /// </summary>
    void OnAddUpdate() {
      if (this.InEditMode) {
        this.QueryInputVariables.Remove(this.UpdateVariable);
        this.QueryInputVariables.Add(CurrentVariable);
        this.UpdateVariable = null;
      } else if (this.InAddMode) {
        this.QueryInputVariables.Add(CurrentVariable);
      }
      // The working list goes back to the bound property before the modes are cleared, and
      // clearing the modes re-enables Add, Edit and Delete.
      RefreshQueryInputVariables();
      this.InEditMode = false;
      this.InAddMode = false;
      // CurrentVariable must be nulled here, because setting SelectedVariable to null does not
      // clear it.
      this.CurrentVariable = null;
      this.SelectedVariable = null;
    }

    /// <summary>
    /// The argument is ignored; editing depends only on the mode flags and on whether any input
    /// variable is available.
    /// </summary>
    bool CanEdit(ProcessVariableData o) {
      return !this.InAddMode && !this.InEditMode && this.AvailableProcessInputVariables != null && this.AvailableProcessInputVariables.Any();
    }

    /// <summary>
    /// Two separate clones are made: UpdateVariable marks the item to replace, and setting
    /// SelectedVariable triggers a third clone into CurrentVariable for editing.
    /// </summary>
    void OnEdit(ProcessVariableData o) {
      this.InEditMode = true;
      this.InAddMode = false;
      this.UpdateVariable = ((ProcessVariableData)o.Clone());
      this.SelectedVariable = ((ProcessVariableData)o.Clone());
    }

    /// <summary>
    /// Deleting is blocked while the user is adding or editing.
    /// </summary>
    bool CanDelete(ProcessVariableData o) {
      return !this.InAddMode && !this.InEditMode;
    }

    /// <summary>
    /// The removed variable is appended to a new available collection, and assigning a new instance
    /// fires OnAvailableInputVariablesChanged so Add and Edit are re-evaluated.
    /// </summary>
    void OnDelete(ProcessVariableData o) {

      this.QueryInputVariables.Remove(o);

      var availableVariables = this.AvailableProcessInputVariables.ToObservable();
      availableVariables.Add(o);
      this.AvailableProcessInputVariables = new ObservableCollection<ProcessVariableData>(availableVariables);
      
      RefreshQueryInputVariables();
    }

    /// <summary>
    /// Assigning the same instance again does not raise a property change, so bound views see later
    /// edits through the collection's own change events.
    /// </summary>
    void RefreshQueryInputVariables() {
      ProcessQueryInputVariables = QueryInputVariables;
    }

    /// <summary>
    /// Leaves add and edit mode without committing, which re-enables the list commands and drops
    /// the working copy and the pending replacement.
    /// </summary>
    void OnQueryClear() {
      this.InAddMode = false;
      this.InEditMode = false;
      this.CurrentVariable = null;
      this.SelectedVariable = null;
      this.UpdateVariable = null;
    }
  }
}
