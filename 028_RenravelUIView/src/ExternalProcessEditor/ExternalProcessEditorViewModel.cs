/*
 * Drives an editor for a process backed by a method of an external reference. The user picks a
 * reference, then a namespace, class and method from lists built from that reference's detail, and
 * the chosen method's inputs and outputs become the process's parameters. Each selection setter
 * writes into the edited model definition and rebuilds the next list down. So picking a namespace
 * clears the class, which clears the method, which regenerates data transfer definitions, the type
 * list and the parameters. Loading, post-save reloads and timestamp checks keep a cloned working
 * copy in step with the stored definition, and the parameter list editor in the service parameter
 * region shares the AvailableTypes collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Prism.Commands;

using Renravel.Common;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.ExternalReference;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.ExternalService.ExternalReference;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcess.ParameterListEditor;
using Renravel.UI.View.ExternalProcessEditor.ExternalProcessParameterListEditor;

namespace Renravel.UI.View.ExternalProcessEditor
{
  /// <summary>
  /// Defines the view model for the external process editor.
  /// </summary>
  public class ExternalProcessEditorViewModel : EditorViewModelBase, IExternalProcessEditorViewModel,
    IModelEditorComponentSource<IExternalProcessDefinition>
  {

    #region Private Fields

    /// <summary>
    /// Outcome of generating data transfer definitions for the selected method. It is null when no
    /// method name is set or after a save has persisted the generated ones, and it drives the two
    /// data transfer commands and IsDataTransferGenerationError.
    /// </summary>
    private ExternalReferenceDataTransferGenerationResult _dataTransferGenerationResult;
    /// <summary>
    /// Recorded after loading or saving as the larger of the process and data transfer service
    /// timestamps; InitializeModel compares it with the process service timestamp to decide whether
    /// to reload.
    /// </summary>
    private long _modelDefinitionLastUpdateTimestampField;
    /// <summary>
    /// Cache for OperatingContext; filled on first read and not reset anywhere in this class.
    /// </summary>
    private IOperatingContext _operatingContextField;
    /// <summary>
    /// Instance last read from ExternalProcessDefinitionService; the editor works on a clone of it,
    /// so edits leave this object as it was.
    /// </summary>
    private IExternalProcessDefinition _storedModelDefinitionField;
    private ExternalReferenceDetailInformation _referenceDetailInformationField;
    private ExternalMethod _selectedExternalMethodField;
    private IExternalProcessDefinition _modelDefinitionField;
    private Dictionary<Identifier, IEntityDefinition> _modelDefinitionsWithPendingChangesField;
    private IEntityDataItem _selectedPropertyField;
    private bool _showExpandedTabField;
    private ILibraryDefinition _libraryDefinitionField;
    private bool _isEditModeField;
    private ChangeMonitor _changeMonitorField;
    private DelegateCommand _navigateToOwnerModelCommandField;
    private DelegateCommand _enableProcessEditCommandField;
    private DelegateCommand _showNewDataTransfersCommandField;
    private DelegateCommand _showDataTransfersErrorsCommandField;
    private ObservableCollection<String> _availableNamespacesField;
    private ObservableCollection<String> _availableClassNamesField;
    private ObservableCollection<String> _availableMethodNamesField;

    #endregion

    #region Public Events

    /// <summary>
    /// Event for pre save
    /// </summary>
    public event EventHandler OnPreSaveEventHandler;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the operating context.
    /// </summary>
    /// <value>
    /// The operating context.
    /// </value>
    public override IOperatingContext OperatingContext
    {
      get
      {
        // The context is chosen on the first read and reused afterwards, so a read made before
        // ModelDefinition is set yields a context built without the library check.
        if( _operatingContextField == null)
        {
          var context = base.OperatingContext;

          if( context is ImplementationProjectContext)
          {
            // A model whose library is not the project's implementation library is edited in a
            // library project context. Example: with an implementation project current and the
            // model in another library, the context switches; a model in the implementation
            // library keeps the base context.
            if( ModelDefinition != null && ModelDefinition.LibraryDefinition != null && ! Equals( ProjectDefinition.ImplementationLibrary, ModelDefinition.LibraryDefinition))
            {
              context = new LibraryProjectContext( ProjectDefinition);
            }
          }

          // Whichever base context was chosen is wrapped in the editor-specific context before
          // caching.
          _operatingContextField = new ExternalProcessEditorOperatingContext( context);
        }

        return _operatingContextField;
      }
    }

    /// <summary>
    /// Gets the editable component.
    /// </summary>
    /// <value>
    /// The editable component.
    /// </value>
    public override IEditableComponent EditableComponent => ModelDefinition;

    /// <summary>
    /// Gets the editor title.
    /// </summary>
    /// <value>
    /// The editor title.
    /// </value>
    public override string Title => ModelDefinition.Name;

    /// <summary>
    /// Dictionary to store namespace, model definition pairs that have pending changes for project merging.
    /// </summary>
    /// <value>
    /// A dictionary of namespace, model definition pairs for model definitions that have pending changes.
    /// </value>
    public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
    {
      get { return _modelDefinitionsWithPendingChangesField; }
      set
      {
        // The changing notification goes out before the equality check, so assigning the same
        // dictionary raises PropertyChanging without a matching PropertyChanged.
        OnPropertyChanging("ModelDefinitionsWithPendingChanges");
        if( Equals( ModelDefinitionsWithPendingChanges, value))
        {
          return;
        }

        _modelDefinitionsWithPendingChangesField = value;
        OnPropertyChanged( "ModelDefinitionsWithPendingChanges");
      }
    }

    /// <summary>
    /// Gets or sets the selected property.
    /// </summary>
    /// <value>
    /// The selected property.
    /// </value>
    public IEntityDataItem SelectedProperty
    {
      get { return _selectedPropertyField; }
      set
      {
        if( Equals( _selectedPropertyField, value))
        {
          return;
        }

        OnPropertyChanging( "SelectedProperty");
        _selectedPropertyField = value;
        OnPropertyChanged( "SelectedProperty");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether expanded tab view is shown.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the expanded view tab is shown; otherwise, <c>false</c>.
    /// </value>
    public bool ShowExpandedTab
    {
      get { return _showExpandedTabField; }
      set
      {
        if( _showExpandedTabField == value)
        {
          return;
        }

        OnPropertyChanging( "ShowExpandedTab");
        _showExpandedTabField = value;
        OnPropertyChanged( "ShowExpandedTab");
      }
    }

    /// <summary>
    /// Gets the project definition.
    /// </summary>
    /// <value>
    /// The project definition.
    /// </value>
    public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

    /// <summary>
    /// Gets the library definition of the model being edited.
    /// </summary>
    /// <value>
    /// The library definition.
    /// </value>
    public ILibraryDefinition LibraryDefinition
    {
      get { return _libraryDefinitionField; }
      private set
      {
        if( Equals( _libraryDefinitionField, value))
        {
          return;
        }

        OnPropertyChanging( "LibraryDefinition");
        _libraryDefinitionField = value;
        OnPropertyChanged( "LibraryDefinition");
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is in edit mode.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is in edit mode; otherwise, <c>false</c>.
    /// </value>
    public bool IsEditMode
    {
      get { return _isEditModeField; }
      private set
      {
        if( _isEditModeField == value)
        {
          return;
        }

        OnPropertyChanging( "IsEditMode");
        _isEditModeField = value;
        OnPropertyChanged( "IsEditMode");
      }
    }

    /// <summary>
    /// Gets or sets the change monitor.
    /// </summary>
    /// <value>
    /// The change monitor.
    /// </value>
    public ChangeMonitor ChangeMonitor
    {
      get { return _changeMonitorField; }
      set
      {
        if( Equals( _changeMonitorField, value))
        {
          return;
        }

        OnPropertyChanging( "ChangeMonitor");
        _changeMonitorField = value;
        OnPropertyChanged( "ChangeMonitor");
      }
    }

    /// <summary>
    /// Gets or sets the model definition.
    /// </summary>
    /// <value>
    /// The model definition.
    /// </value>
    public IExternalProcessDefinition ModelDefinition
    {
      get { return _modelDefinitionField; }
      private set
      {
        // Every property that reads through ModelDefinition is announced, since swapping the model
        // changes all of them at once; the changing notifications fire even when the new value
        // equals the current one and the setter then returns.
        OnPropertyChanging( "OperatingContext");
        OnPropertyChanging( "EditableComponent");
        OnPropertyChanging( "Title");

        OnPropertyChanging( "Name");
        OnPropertyChanging( "Namespace");
        OnPropertyChanging( "Description");
        OnPropertyChanging( "SelectedReference");
        OnPropertyChanging( "SelectedExternalNamespace");
        OnPropertyChanging( "SelectedExternalClassName");
        OnPropertyChanging( "SelectedExternalMethodName");

        OnPropertyChanging( "ModelDefinition");

        if( Equals( _modelDefinitionField, value))
        {
          return;
        }

        // InternalSetModelDefinition only stores the field; the loading paths call it directly and
        // so raise none of these notifications.
        InternalSetModelDefinition( value);

        OnPropertyChanged( "OperatingContext");
        OnPropertyChanged( "EditableComponent");
        OnPropertyChanged( "Title");

        OnPropertyChanged( "Name");
        OnPropertyChanged( "Namespace");
        OnPropertyChanged( "Description");
        OnPropertyChanged( "SelectedReference");
        OnPropertyChanged( "SelectedExternalNamespace");
        OnPropertyChanged( "SelectedExternalClassName");
        OnPropertyChanged( "SelectedExternalMethodName");

        OnPropertyChanged( "ModelDefinition");
      }
    }

    /// <summary>
    /// Gets or sets the command that will be executed when the navigate to owner model button is tapped.
    /// </summary>
    /// <value>
    /// The navigate to owner model command.
    /// </value>
    public DelegateCommand NavigateToOwnerModelCommand
    {
      get { return _navigateToOwnerModelCommandField; }
      set
      {
        if( Equals( _navigateToOwnerModelCommandField, value))
        {
          return;
        }

        OnPropertyChanging( "NavigateToOwnerModelCommand");
        _navigateToOwnerModelCommandField = value;
        OnPropertyChanged( "NavigateToOwnerModelCommand");
      }
    }

    /// <summary>
    /// Gets or sets the command that will be executed when the process edit is enabled
    /// </summary>
    /// <value>
    /// The EnableProcessEditCommand.
    /// </value>
    public DelegateCommand EnableProcessEditCommand
    {
      get { return _enableProcessEditCommandField; }
      set
      {
        if( Equals( _enableProcessEditCommandField, value))
        {
          return;
        }

        OnPropertyChanging( "EnableProcessEditCommand");
        _enableProcessEditCommandField = value;
        OnPropertyChanged( "EnableProcessEditCommand");
      }
    }

    public DelegateCommand ShowNewDataTransfersCommand
    {
      get { return _showNewDataTransfersCommandField; }
      set
      {
        if( Equals( _showNewDataTransfersCommandField, value))
        {
          return;
        }

        OnPropertyChanging( "ShowNewDataTransfersCommand");
        _showNewDataTransfersCommandField = value;
        OnPropertyChanged( "ShowNewDataTransfersCommand");
      }
    }

    public DelegateCommand ShowDataTransfersErrorsCommand
    {
      get { return _showDataTransfersErrorsCommandField; }
      set
      {
        if( Equals( _showDataTransfersErrorsCommandField, value))
        {
          return;
        }

        OnPropertyChanging( "ShowDataTransfersErrorsCommand");
        _showDataTransfersErrorsCommandField = value;
        OnPropertyChanged( "ShowDataTransfersErrorsCommand");
      }
    }

    public ObservableCollection<ITypeDefinition> ListItemTypes { get; } = new ObservableCollection<ITypeDefinition>();

    public ObservableCollection<ITypeDefinition> NullableItemTypes { get; } = new ObservableCollection<ITypeDefinition>();

    /// <summary>
    /// Single list of parameter types offered to the parameter list editors;
    /// UpdateAvailableDataTypes clears and refills it in place, and the same instance is handed to
    /// those editors.
    /// </summary>
    public ObservableCollection<ParameterTypeItem> AvailableTypes { get; } = new ObservableCollection<ParameterTypeItem>();

    /// <summary>
    /// Only errors count here; warnings alone leave this false even though they enable
    /// ShowDataTransfersErrorsCommand.
    /// </summary>
    public bool IsDataTransferGenerationError => _dataTransferGenerationResult != null && _dataTransferGenerationResult.Errors.IsNotEmpty();

    /// <summary>
    /// Filled by RetrieveDataTransfersTypes with filtered service types, ending after each
    /// retrieval with an InvalidTypeDefinition entry that GetAvailableDataType uses as its last
    /// fallback.
    /// </summary>
    public IList<ITypeDefinition> DeclaredDataTypes { get; } = new List<ITypeDefinition>();
    #endregion

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
      get { return ModelDefinition.Name; }
      set
      {
        OnPropertyChanging( "Name");

        // Ordinal comparison, so a change in letter case alone counts as an edit; the save command
        // re-evaluates because a blank name blocks saving.
        if( String.Equals( Name, value, StringComparison.Ordinal))
        {
          return;
        }

        ModelDefinition.Name = value;
        SaveCommand.RaiseCanExecuteChanged();
        OnPropertyChanged( "Name");
      }
    }

    /// <summary>
    /// Gets the namespace.
    /// </summary>
    /// <value>
    /// The namespace.
    /// </value>
    public string Namespace => ModelDefinition.Namespace.Name;

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description
    {
      get { return ModelDefinition.Description; }
      set
      {
        OnPropertyChanging( "Description");

        // Same ordinal check as Name; a description is not a required field, so this only
        // re-evaluates the save command's state.
        if( String.Equals( Description, value, StringComparison.Ordinal))
        {
          return;
        }

        ModelDefinition.Description = value;
        SaveCommand.RaiseCanExecuteChanged();
        OnPropertyChanged( "Description");
      }
    }

    /// <summary>
    /// Gets or sets the selected external reference.
    /// </summary>
    /// <value>
    /// The selected external reference.
    /// </value>
    public IExternalReferenceDefinition SelectedReference
    {
      get { return ModelDefinition.ExternalReference; }
      set
      {
       OnPropertyChanging( "SelectedReference");

        if( Equals( SelectedReference, value))
          return;

        // The reference is written to the model first because GetReferenceDetail reads it back
        // through SelectedReference; assigning the detail then rebuilds the namespace, class and
        // method lists.
        ModelDefinition.ExternalReference = value;
        ReferenceDetailInformation = GetReferenceDetail();

        OnPropertyChanged( "SelectedReference");
      }
    }

    public ExternalReferenceDetailInformation ReferenceDetailInformation
    {
      get { return _referenceDetailInformationField; }
      set
      {
        if( Equals( _referenceDetailInformationField, value))
        {
          return;
        }

        OnPropertyChanging( "ReferenceDetailInformation");
        _referenceDetailInformationField = value;
        OnPropertyChanged( "ReferenceDetailInformation");

        // Lists are rebuilt in dependency order: namespaces come straight from the detail, class
        // names filter by the model's current namespace, and method names need both namespace and
        // class. A stored namespace missing from the new detail therefore leaves the class list
        // empty.
        UpdateAvailableNamespaces();
        UpdateAvailableExternalEntityNames();
        UpdateAvailableMethodNames();

        SaveCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// Gets or sets the collection of available namespaces available with the selected external reference.
    /// </summary>
    /// <value>
    /// The available namespaces.
    /// </value>
    public ObservableCollection<String> AvailableNamespaces
    {
      get { return _availableNamespacesField; }
      set
      {
        OnPropertyChanging( "AvailableNamespaces");
        if( Equals( AvailableNamespaces, value))
        {
          return;
        }

        _availableNamespacesField = value;
        OnPropertyChanged( "AvailableNamespaces");
      }
    }

    /// <summary>
    /// Gets or sets the selected external namespace.
    /// </summary>
    /// <value>
    /// The selected external namespace.
    /// </value>
    public String SelectedExternalNamespace
    {
      get { return ModelDefinition.ExternalNamespace; }
      set
      {
        OnPropertyChanging( "SelectedExternalNamespace");
        if( String.Equals( SelectedExternalNamespace, value, StringComparison.Ordinal))
        {
          return;
        }

        // Changing the namespace rebuilds class names and then clears the class, which in turn
        // clears the method and the parameters; if the class was already null that assignment
        // returns early and the cascade stops there.
        ModelDefinition.ExternalNamespace = value;
        UpdateAvailableExternalEntityNames();

        SelectedExternalClassName = null;

        SaveCommand.RaiseCanExecuteChanged();

        OnPropertyChanged( "SelectedExternalNamespace");
      }
    }

    /// <summary>
    /// Gets or sets the collection of available class names available with the selected external namespace.
    /// </summary>
    /// <value>
    /// The available class names.
    /// </value>
    public ObservableCollection<String> AvailableClassNames
    {
      get { return _availableClassNamesField; }
      set
      {
        OnPropertyChanging( "AvailableClassNames");
        if( Equals( AvailableClassNames, value))
        {
          return;
        }

        _availableClassNamesField = value;
        OnPropertyChanged( "AvailableClassNames");
      }
    }

    public String SelectedExternalClassName
    {
      get { return ModelDefinition.ExternalClassName; }
      set
      {
        OnPropertyChanging( "SelectedExternalClassName");
        if( String.Equals( SelectedExternalClassName, value, StringComparison.Ordinal))
        {
          return;
        }

        // Assigning null to the method name below re-resolves the method and rebuilds parameters,
        // unless the method name was already null.
        ModelDefinition.ExternalClassName = value;
        UpdateAvailableMethodNames();

        SelectedExternalMethodName = null;

        SaveCommand.RaiseCanExecuteChanged();

        OnPropertyChanged( "SelectedExternalClassName");
      }
    }

    public ObservableCollection<String> AvailableMethodNames
    {
      get { return _availableMethodNamesField; }
      set
      {
        OnPropertyChanging( "AvailableMethodNames");
        if( Equals( AvailableMethodNames, value))
        {
          return;
        }

        _availableMethodNamesField = value;
        OnPropertyChanged( "AvailableMethodNames");
      }
    }

    public String SelectedExternalMethodName
    {
      get { return ModelDefinition.ExternalMethodName; }
      set
      {
        OnPropertyChanging( "SelectedExternalMethodName");
        if( String.Equals( SelectedExternalMethodName, value, StringComparison.Ordinal))
        {
          return;
        }

        // The name is stored before the lookup because FindReferencedExternalMethod resolves the
        // method from the model definition.
        ModelDefinition.ExternalMethodName = value;

        SelectedExternalMethod = FindReferencedExternalMethod();

        // A process with no name takes the method's name. Example: Name is empty and the user
        // picks GetOrders, so Name becomes GetOrders through its setter, which notifies and
        // re-evaluates saving; an existing name is not overwritten.
        if( String.IsNullOrEmpty(Name) )
        {
          Name = value;
        }

        SaveCommand.RaiseCanExecuteChanged();

        OnPropertyChanged( "SelectedExternalMethodName");
      }
    }

    public ExternalMethod SelectedExternalMethod
    {
      get { return _selectedExternalMethodField; }
      set
      {
        OnPropertyChanging( "SelectedExternalMethod");
        // When the lookup yields the same method as before, nothing is regenerated and the
        // existing parameters stay.
        if( Equals( _selectedExternalMethodField, value))
        {
          return;
        }

        InternalSetSelectedExternalMethod( value);

        OnPropertyChanged( "SelectedExternalMethod");
      }
    }

    /// <summary>
    /// Explicit interface member exposing the base IsSaving flag to callers that hold the
    /// component-source interface.
    /// </summary>
    bool IModelEditorComponentSource<IExternalProcessDefinition>.IsSaving
    {
      get { return base.IsSaving; }
      set { base.IsSaving = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExternalProcessEditorViewModel"/> class.
    /// </summary>
    /// <param name="view">The view.</param>
    public ExternalProcessEditorViewModel( IExternalProcessEditorView view) : base( view)
    {
      // Created once here; the update methods clear and refill these same instances rather than
      // replacing them.
      AvailableNamespaces = new ObservableCollection<String>();
      AvailableClassNames = new ObservableCollection<String>();
      AvailableMethodNames = new ObservableCollection<String>();

      // AutoCleanupAction receives a setup action and its undo; the monitor has to exist before
      // MonitorProperties is called on it below.
      AutoCleanupAction( () => ChangeMonitor = new ChangeMonitor( this), () => ChangeMonitor.StopMonitoring());

      // Only these five properties are watched; selecting a reference, replacing
      // ReferenceDetailInformation or editing parameters is not among them.
      ChangeMonitor.MonitorProperties<ExternalProcessEditorViewModel>( this,
                                                                       model => model.Name,
                                                                       model => model.Description,
                                                                       model => model.SelectedExternalNamespace,
                                                                       model => model.SelectedExternalClassName,
                                                                       model => model.SelectedExternalMethodName);

      AutoCleanupAction( () => ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent,
                         () => ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent);
    }

    /// <summary>
    /// Initializes the editor from the specified navigation context.
    /// </summary>
    /// <param name="navigationContext">The navigation context.</param>
    public override void InitializeModel( Prism.Regions.NavigationContext navigationContext)
    {
      // The navigation parameters carry the library, process and external reference identifiers
      // used below.
      var navigationParameters = new ExternalProcessEditorNavigationParameters( navigationContext.Parameters);

      LibraryDefinition = LibraryDefinitionService.Current.FindById( navigationParameters.LibraryId);

      // The first navigation loads or creates the model; a later one reuses the open editor and
      // reloads only when the service has newer data and there are no unsaved or never-saved edits
      // to overwrite.
      if( ModelDefinition == null)
      {
        InitializeModelDefinition( navigationParameters);
      }
      else if( _modelDefinitionLastUpdateTimestampField < ExternalProcessDefinitionService.Current.LastUpdateTimestamp && !IsDirty && !HasNeverBeenSaved)
      {
        // Example: the editor recorded 100, the process service now reports 120, and the editor is
        // clean and was saved before, so it reloads. Monitoring is paused around the reload, and a
        // false result for a deleted model is ignored here.
        ChangeMonitor.Pause();
        TryRefresh();
        ChangeMonitor.Resume();
      }

      // Types are re-read on every navigation, then the larger of the two service timestamps is
      // recorded. Example: process 120 and data transfer 150 store 150, so a later process
      // timestamp of 140 does not count as newer.
      RetrieveDataTransfersTypes();
      SetModelDefinitionLastUpdateTimestamp();
    }

    /// <summary>
    /// Determines whether the save command can execute.
    /// </summary>
    /// <param name="ignoreDirty">if set to <c>true</c> ignore the dirty flag.</param>
    /// <returns>
    ///   <c>true</c> if the save command can execute; otherwise, <c>false</c>.
    /// </returns>
    public bool CanExecuteSaveCommand( bool ignoreDirty)
    {
      // Without ignoreDirty a clean editor is rejected at once; with it, the combined test below
      // checks IsDirty again, so a clean editor is rejected either way.
      if( ! ignoreDirty)
      {
        if( ! IsDirty)
        {
          return false;
        }
      }

      // Saving also needs an unlocked latest version, a non-blank name, and all three of
      // namespace, class and method set.
      if( ! IsDirty || IsLocked || String.IsNullOrWhiteSpace( Name) || SelectedExternalNamespace.IsEmpty()
          || SelectedExternalClassName.IsEmpty() || SelectedExternalMethodName.IsEmpty()
          || ! IsLatestVersion )
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Refreshes the model.
    /// </summary>
    public void RefreshModel()
    {
      // Used after a save: reads the stored definition again, replaces the working copy with a
      // clone of it and records the new timestamp, so InitializeModel does not reload the same
      // data.
      _storedModelDefinitionField = ExternalProcessDefinitionService.Current.FindById( ModelDefinition.Id);
      UpdateEditorWithFreshModel();
      SetModelDefinitionLastUpdateTimestamp();
    }

    #region Save

    public void Save()
    {
      // The wait cursor ends when the using block exits, including when the save throws.
      using( WaitCursor.StartWait())
      {
        IsSaving = true;
        // Pre-save listeners run before anything is persisted.
        if( OnPreSaveEventHandler != null)
        {
          OnPreSaveEventHandler( this, EventArgs.Empty);
        }

        // Generated data transfers are saved and tracked first; then the save helper saves the
        // process and calls SaveComponent, which reloads the editor from the stored result.
        EnableVersionControlTrackingOfDataTransferDefinitions();
        new RefactorableModelSaveHelper( OperatingContext).Save( ModelDefinition, SaveComponent);
        // After a save that returns normally, the editor leaves the saving state and returns to
        // read-only mode.
        IsSaving = false;
        IsEditMode = false;
      }
    }

    /// <summary>
    /// Performs post save processing
    /// </summary>
    public void PerformPostSaveProcessing()
    {
      base.PerformPostSaveProcessing();
    }

    #endregion

    void IModelEditorComponentSource<IExternalProcessDefinition>.CheckOut()
    {
      base.CheckOut();
    }

    protected override void ExecuteSaveCommand()
    {
      // A duplicate name stops the save after an OK dialog asks the user to change it; nothing is
      // persisted.
      if( IsModelDefinitionNameValid())
      {
        Save();
      }
    }

    /// <summary>
    /// The parameterless override always applies the dirty check.
    /// </summary>
    protected override bool CanExecuteSaveCommand()
    {
      return CanExecuteSaveCommand(false);
    }

    /// <summary>
    /// Configures the commands.
    /// </summary>
    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();

      // The two data transfer commands get can-execute predicates tied to
      // _dataTransferGenerationResult; the code that replaces that result raises their
      // CanExecuteChanged.
      NavigateToOwnerModelCommand = new DelegateCommand( NavigateToOwnerModel);
      EnableProcessEditCommand = new DelegateCommand( EnableProcessEdit);
      ShowDataTransfersErrorsCommand = new DelegateCommand( ShowDataTransfersErrors, IsShowDataTransfersErrorsCommandEnabled);
      ShowNewDataTransfersCommand = new DelegateCommand( ShowNewDataTransfers, IsShowNewDataTransfersCommandEnabled);
    }

    /// <summary>
    /// Tries to the refresh.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if the refresh was successful; otherwise, <c>false</c>.
    /// </returns>
    protected override bool TryRefresh()
    {
      // A null result means the stored definition is gone; the editor then keeps its current copy
      // and reports false.
      _storedModelDefinitionField = ExternalProcessDefinitionService.Current.FindById( ModelDefinition.Id);

      if( _storedModelDefinitionField == null)
      { 
        // the model definition was deleted
        return false;
      }
      
      UpdateEditorWithFreshModel();
      return true;
    }

    protected override void UpdateModel( IModelDefinition updateFromSource)
    {
      // Merges the given source into the working copy in the editor's context, then rebuilds the
      // types and pushes them, with the model, to the open parameter list editors.
      ModelDefinition.UpdateFrom( updateFromSource, OperatingContext);

      UpdateEditorModelComponents();
    }

    #region Helper Methods
    private void InternalSetModelDefinition( IExternalProcessDefinition o)
    {
      _modelDefinitionField = o;
    }

    private void InternalSetSelectedExternalMethod( ExternalMethod o)
    {
      _selectedExternalMethodField = o;

      // The order matters here. Data transfers are generated first because
      // UpdateAvailableDataTypes adds them to the type list, and that list must be complete before
      // parameters are built, since GenerateParameter looks types up in AvailableTypes.
      UpdateGeneratedDataTransfers();
      UpdateAvailableDataTypes();
      // Existing inputs and outputs are dropped and rebuilt from the method's signature, so
      // parameter edits on the model are replaced.
      ModelDefinition.InputParameters.RemoveAll();
      ModelDefinition.OutputParameters.RemoveAll();
      UpdateAvailableInputs();
      UpdateAvailableOutputs();
      // Navigating shows the parameter list editor and hands it the rebuilt parameters and types.
      NavigateToParameterListEditor();
      SaveCommand.RaiseCanExecuteChanged();
    }
    #endregion

    private void EnableVersionControlTrackingOfDataTransferDefinitions()
    {
      // Runs only when something was generated; a result that holds only errors or warnings is
      // kept and stays visible through its commands.
      if( _dataTransferGenerationResult != null && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
      {
        ICollection<IDataTransferDefinition> generatedDataTransfers = _dataTransferGenerationResult.GeneratedDataTransferMap.Keys;

        if( generatedDataTransfers.IsNotEmpty())
        {
          // All generated definitions are saved in one call, and then tracking is enabled on each
          // of them.
          DataTransferDefinitionService.Current.SaveAll( generatedDataTransfers, OperatingContext, null);

          foreach( IDataTransferDefinition dataTransfer in generatedDataTransfers)
          {
            EnableVersionControlTracking( dataTransfer);
          }
        }

        // The result is cleared so the same definitions are not saved twice, and the commands and
        // the error flag switch off.
        _dataTransferGenerationResult = null;
        ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
        ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
        OnPropertyChanged( "IsDataTransferGenerationError");
      }
    }

    private void InitializeModelDefinition(ExternalProcessEditorNavigationParameters navigationParameters)
    {
      Identifier foundExternalProcessId = navigationParameters.ExternalProcessId;
      
      // The navigation's process id is looked up first: a hit opens the stored process read-only,
      // and a miss creates a new process with that id.
      _storedModelDefinitionField = ExternalProcessDefinitionService.Current.FindById( foundExternalProcessId);
      
      if( _storedModelDefinitionField != null)
      { 
        // found it, we are in read-only mode
        IsEditMode = false;
        
        // Edits go to a clone. The namespace, class and method lists stay empty until
        // EnableProcessEdit or a new reference selection loads the reference detail.
        InternalSetModelDefinition((IExternalProcessDefinition) _storedModelDefinitionField.Clone());
        
        UpdateAvailableParameters();
      }
      else
      { 
        // create new process
        ILibraryDefinition foundLibrary = LibraryDefinitionService.Current.FindById( navigationParameters.LibraryId);
        IExternalReferenceDefinition selectedDefinition = ExternalReferenceDefinitionService.Current.FindById(navigationParameters.ExternalReferenceId);
        IsEditMode = true;

        // A new process starts with no name, the navigation's id and the library's data object;
        // assigning SelectedReference through its setter loads the reference detail and fills the
        // namespace list.
        InternalSetModelDefinition( new ExternalProcessDefinition( null, foundExternalProcessId, foundLibrary.LibraryDco));
        SelectedReference = selectedDefinition;
        
        // Marked dirty and never saved, so the save command can enable once the required fields
        // are filled and InitializeModel never reloads over it.
        IsDirty = true;
        HasNeverBeenSaved = true;
      }
    }

    /// <summary>
    /// Updates the editor.
    /// </summary>
    private void UpdateEditorWithFreshModel()
    {
      // A fresh clone every time, so the stored instance stays untouched by edits.
      InternalSetModelDefinition( (IExternalProcessDefinition)_storedModelDefinitionField.Clone());

      UpdateEditorModelComponents();
    }

    /// <summary>
    /// Updates the document.
    /// </summary>
    private void UpdateEditorModelComponents()
    {
      // Types are re-read before the type list is built, and the tabs then receive both.
      RetrieveDataTransfersTypes();
      UpdateAvailableDataTypes();
      UpdateEditorTabs();
    }

    private void UpdateEditorTabs()
    {
      string navigationRegion = RegionNames.ServiceParameterRegion;
      // Every parameter list view already in the service parameter region gets the shared type
      // collection and the current model; if none is open, nothing happens.
      foreach( var parameterList in RegionManager.Regions[ navigationRegion].Views.OfType<IExternalProcessParameterListEditorViewModel>())
      {
        parameterList.AvailableTypes = AvailableTypes;
        parameterList.Refresh( ModelDefinition);
      }
    }

    private void NavigateToParameterListEditor()
    {
      // InitializeParameterListEditor is passed as the setup callback for the parameter list view
      // model.
      NavigationService.Current.NavigateTo<IExternalProcessParameterListEditorViewModel>( RegionManager, RegionNames.ServiceParameterRegion, InitializeParameterListEditor);
    }

    private void InitializeParameterListEditor( IExternalProcessParameterListEditorViewModel parameterList)
    {
      // The list editor gets a back reference to this editor, the shared type collection and the
      // current model to display.
      parameterList.SourceEditor = this;
      parameterList.AvailableTypes = AvailableTypes;
      parameterList.Refresh( ModelDefinition);
    }

    private bool IsModelDefinitionNameValid()
    {
      // The duplicate check runs in the editor's operating context.
      if( ExternalProcessDefinitionService.Current.IsDuplicateName(ModelDefinition,
                                                                   OperatingContext))
      {
        ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Duplicate name.",
                                               "Review and update the duplicate name.");
        return false;
      }

      return true;
    }

    private void SaveComponent(  Identifier identifierOfModelDefinitionToSave)
    {
      // After the base save, the editor reloads from the service with monitoring paused and
      // records the new timestamp.
      base.SaveComponent( identifierOfModelDefinitionToSave);
      ChangeMonitor.Pause();
      RefreshModel();
      ChangeMonitor.Resume();
    }

    private void SetModelDefinitionLastUpdateTimestamp()
    {
      _modelDefinitionLastUpdateTimestampField = TimestampOfLatestDataItemUsed();
    }

    private long TimestampOfLatestDataItemUsed()
    {
      // Taking the larger value means data transfer updates also advance the recorded timestamp.
      return Math.Max( ExternalProcessDefinitionService.Current.LastUpdateTimestamp, DataTransferDefinitionService.Current.LastUpdateTimestamp);
    }

    private void RetrieveDataTransfersTypes()
    {
      // Filtering keeps only usable types, then an InvalidTypeDefinition is appended as the
      // catch-all that GetAvailableDataType falls back to.
      List<ITypeDefinition> dataTypes = DataTransferDefinitionService.Current.RetrieveDataTransferSpecificTypes(OperatingContext).Where(IsAvailableDataType).ToList();
      dataTypes.Add(new InvalidTypeDefinition());
      // The same list instance is cleared and refilled, since the property has no setter.
      DeclaredDataTypes.Clear();
      DeclaredDataTypes.AddRange(dataTypes);
    }

    private bool IsAvailableDataType(ITypeDefinition dataType)
    {
      // Test and enumeration indicator types are never offered.
      if( dataType is TestTypeDefinition || dataType is EnumerationIndicatorTypeDefinition)
      {
        return false;
      }

      var dataTransfer = dataType.ModelDefinition as IDataTransferDefinition;
      // Types that are not data transfers are kept; a data transfer is kept only when it
      // originates from the model's current external reference. Example: a data transfer generated
      // for reference A is hidden while the model points at reference B.
      return dataTransfer == null || Equals( dataTransfer.Originator, ModelDefinition.ExternalReference);
    }

    private void UpdateAvailableParameters()
    {
      // Used when an existing process is opened: types are read and built before the list editor
      // is shown with the stored parameters.
      RetrieveDataTransfersTypes();
      UpdateAvailableDataTypes();
      NavigateToParameterListEditor();
    }
    
    private void NavigateToOwnerModel()
    {
      // Opens the external reference that owns this process, in the editor's context.
      ModelNavigationService.Current.Navigate( ModelDefinition.ExternalReference, OperatingContext);
    }
    
    private void EnableProcessEdit()
    {
      try
      {
        // The wait cursor starts on the calling thread, and WaitCursor.EndWait is passed as the
        // background task's completion and error callbacks. The catch ends the cursor only when
        // scheduling itself throws, and then rethrows.
        WaitCursor.StartWait();
        BackgroundTaskUtil.ExecuteAsync(UpdateExternalProcessDefinition, WaitCursor.EndWait, ex=> WaitCursor.EndWait());
      }
      catch( Exception)
      {
        WaitCursor.EndWait();
        throw;
      }
    }

    private bool IsShowDataTransfersErrorsCommandEnabled()
    {
      // Enabled when the last generation produced errors or warnings.
      return _dataTransferGenerationResult != null
             && (_dataTransferGenerationResult.Errors.IsNotEmpty() || _dataTransferGenerationResult.Warnings.IsNotEmpty());
    }
    
    private void ShowDataTransfersErrors()
    {
      // Errors come before warnings in the single list shown to the user.
      List<string> allErrors = new List<string>();
      if (_dataTransferGenerationResult.Errors.IsNotEmpty())
      {
        allErrors.AddRange(_dataTransferGenerationResult.Errors);
      }

      if (_dataTransferGenerationResult.Warnings.IsNotEmpty())
      {
        allErrors.AddRange(_dataTransferGenerationResult.Warnings);
      }

      ConfirmationDialogService.Current.Show(ConfirmationType.Ok,
                                             "The following Data Contract errors were detected", allErrors, null);
    }

    private bool IsShowNewDataTransfersCommandEnabled()
    {
      // Enabled only while generated data transfers are waiting to be saved.
      return _dataTransferGenerationResult != null && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty();
    }

    private void ShowNewDataTransfers()
    {
      // Lists the names of generated definitions that have not yet been saved.
      var dtNames = _dataTransferGenerationResult.GeneratedDataTransferMap.Keys.Select(dt => dt.Name).ToList();
      ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "The following Data Contracts were auto-generated",
                                             dtNames, null);
    }

    private ExternalReferenceDetailInformation GetReferenceDetail()
    {
      // No reference means no detail, which empties all three selection lists.
      if( SelectedReference == null)
      {
        return null;
      }

      return ExternalReferenceDefinitionService.Current.RetrieveExternalReferenceDetail( SelectedReference);
    }

    private void UpdateAvailableNamespaces()
    {
      AvailableNamespaces.Clear();

      if( ReferenceDetailInformation != null)
      {
        // Namespaces are de-duplicated and sorted. Example: entities in namespaces B, A and B give
        // the list A, B.
        var externalNamespaces = ReferenceDetailInformation.ExternalEntities.Select(externalEntity => externalEntity.Namespace).Distinct();
        AvailableNamespaces.AddRange(externalNamespaces.OrderBy(currentNamespace => currentNamespace));
      }
    }

    private void UpdateAvailableExternalEntityNames()
    {
      AvailableClassNames.Clear();

      // Class names need a namespace; == is an ordinal match, and repeated entity names appear
      // once.
      if (ReferenceDetailInformation != null && SelectedExternalNamespace.IsNotEmpty())
      {
        var externalEntities = ReferenceDetailInformation.ExternalEntities.Where( e => e.Namespace == SelectedExternalNamespace).Select( entity => entity.EntityName).Distinct();
        AvailableClassNames.AddRange( externalEntities.OrderBy( className => className));
      }
    }

    private void UpdateAvailableMethodNames()
    {
      AvailableMethodNames.Clear();
      if( ReferenceDetailInformation != null
          && SelectedExternalNamespace.IsNotEmpty()
          && SelectedExternalClassName.IsNotEmpty())
      {
        // The service finds the entity from the detail and the model's stored selections; when it
        // finds none, the method list stays empty. Overloaded methods share one entry because
        // names are de-duplicated.
        var externalEntity = ExternalProcessDefinitionService.Current.FindReferencedExternalEntity( ReferenceDetailInformation,ModelDefinition);
        if( externalEntity != null)
        {
          var externalMethods = externalEntity.ExternalMethods.Select( externalMethod => externalMethod.Name).Distinct();
          AvailableMethodNames.AddRange( externalMethods.OrderBy( o => o));
        }        
      }
    }

    private void UpdateAvailableInputs()
    {
      // With no method or no inputs, the input list is cleared; otherwise generated parameters are
      // appended to it, which is why the caller clears it first.
      if( SelectedExternalMethod != null && SelectedExternalMethod.Inputs.IsNotEmpty())
      {
        AddAvailableParameters(SelectedExternalMethod.Inputs, ModelDefinition.InputParameters);
      }
      else
      {
        ModelDefinition.InputParameters.RemoveAll();
      }
    }

    private void UpdateAvailableOutputs()
    {
      // Same rule as UpdateAvailableInputs, applied to the method's outputs.
      if (SelectedExternalMethod != null && SelectedExternalMethod.Outputs.IsNotEmpty())
      {
        AddAvailableParameters(SelectedExternalMethod.Outputs, ModelDefinition.OutputParameters);
      }
      else
      {
        ModelDefinition.OutputParameters.RemoveAll();
      }
    }

    private void AddAvailableParameters(List<ExternalProperty> parametersToBeUpdated, ExternalProcessParameterCollection parametersCollection)
    {
      if (parametersToBeUpdated.IsNotEmpty())
      {
        // Each external property becomes one parameter, added in the order of the property list.
        foreach (ExternalProperty property in parametersToBeUpdated)
        {
          ExternalProcessParameter parameter = GenerateParameter(property);
          parametersCollection.Add(parameter);
        }
      }
    }

    private ParameterTypeItem GetAvailableDataType(ExternalProperty property)
    {
      string propertyType = property.UnqualifiedPropertyType;

      // Common primitive names map case-insensitively to built-in type names; any other name is
      // looked up with its original spelling. Example: INT becomes Integer and Boolean becomes
      // YesNoQuestion, while Int64 is not in the table and stays Int64.
      switch (propertyType.ToLower())
      {
        case "string":
          propertyType = "Text";
          break;
        case "int":
        case "long":
          propertyType = "Integer";
          break;
        case "decimal":
        case "double":
        case "float":
          propertyType = "Decimal";
          break;
        case "date":
        case "datetime":
          propertyType = "Date";
          break;
        case "bool":
        case "boolean":
          propertyType = "YesNoQuestion";
          break;
      }

      // Lookup order: first an item whose IsMatchingDataTransfer accepts the name, then one whose
      // IsMatchingDataTypeName does, then the item wrapping InvalidTypeDefinition. That last item
      // exists only if RetrieveDataTransfersTypes ran before UpdateAvailableDataTypes.
      var availableType = AvailableTypes.FirstOrDefault( parameterItem => parameterItem.IsMatchingDataTransfer( propertyType));

      if (availableType == null)
      {
        availableType = AvailableTypes.FirstOrDefault(parameterItem => parameterItem.IsMatchingDataTypeName(propertyType));
      }

      if(availableType == null)
      {
        availableType = AvailableTypes.FirstOrDefault(parameterItem => parameterItem.ParameterType is InvalidTypeDefinition);
      }

      return availableType;

    }

    private ExternalProcessParameter GenerateParameter(ExternalProperty property)
    {
      bool isNullable = property.IsNullable;
      // A NullableCurrency property type counts as nullable even when the property is not; the
      // check uses the full PropertyType, not the unqualified one.
      if ((!isNullable) && (property.PropertyType == "NullableCurrency"))
      {
        isNullable = true;
      }

      bool isList = property.IsList;
      ParameterTypeItem parameterTypeItem = GetAvailableDataType(property);

      // The variable name becomes the parameter name, while the property name and unqualified type
      // are kept as contract fields; the data type comes from the chosen type item, adjusted for
      // list and nullability.
      return new ExternalProcessParameter(ModelDefinition)
      {
        Name = property.VariableName,
        ContractName = property.PropertyName,
        ContractType = property.UnqualifiedPropertyType,
        ParameterTypeItem = parameterTypeItem,
        DataType = parameterTypeItem.DetermineSanitizedDataType(isList, isNullable)
      };
    }

    private void UpdateExternalProcessDefinition()
    {
      // Runs on a background thread: the reference detail is fetched there, and the property
      // updates go through the dispatcher because they refill collections bound to the view.
      var referenceDetail = GetReferenceDetail();
      Dispatcher.ExecAction(() =>
      {
        ReferenceDetailInformation = referenceDetail;
        // Calls InternalSetSelectedExternalMethod directly, skipping the equality check in
        // SelectedExternalMethod, so data transfers and parameters are regenerated even when the
        // method is unchanged.
        InternalSetSelectedExternalMethod(FindReferencedExternalMethod());
        IsEditMode = true;
      });
    }

    private void UpdateGeneratedDataTransfers()
    {
      // Generation needs a method name; without one, the previous result is discarded. The flag
      // and both commands are refreshed either way.
      if (!string.IsNullOrEmpty(SelectedExternalMethodName))
      {
        _dataTransferGenerationResult = ExternalProcessDefinitionService.Current.GenerateDataTransferDefinitions(SelectedExternalMethod, SelectedReference, ReferenceDetailInformation, OperatingContext);
      }
      else
      {
        _dataTransferGenerationResult = null;
      }

      OnPropertyChanged("IsDataTransferGenerationError");
      ShowNewDataTransfersCommand.RaiseCanExecuteChanged();
      ShowDataTransfersErrorsCommand.RaiseCanExecuteChanged();
    }

    private void UpdateAvailableDataTypes()
    {
      List<ParameterTypeItem> parameters = new List<ParameterTypeItem>();
      // Every declared type becomes an item, then each generated but unsaved data transfer is
      // added, and the whole list is sorted by display name.
      parameters.AddRange(DeclaredDataTypes.Select(dataType => new ParameterTypeItem(dataType, dataType.Name, dataType.DisplayName, dataType.Namespace)));

      if (_dataTransferGenerationResult != null && _dataTransferGenerationResult.GeneratedDataTransferMap.IsNotEmpty())
      {
        foreach (var dataTransfer in _dataTransferGenerationResult.GeneratedDataTransferMap.Keys)
        {
          ParameterTypeItem parameterItem = new ParameterTypeItem(dataTransfer, dataTransfer.Name, dataTransfer.DisplayName, dataTransfer.Namespace);
          parameters.Add(parameterItem);
        }
      }

      // AvailableTypes is refilled in place, so the parameter list editors holding this same
      // collection see the new items.
      AvailableTypes.Clear();
      AvailableTypes.AddRange(parameters.OrderBy(availableType => availableType.DisplayName));
    }

    private ExternalMethod FindReferencedExternalMethod()
    {
      // Resolves the method from ReferenceDetailInformation and the model definition.
      return ExternalProcessDefinitionService.Current.FindReferencedExternalMethod(ReferenceDetailInformation, ModelDefinition);
    }
  }
}
