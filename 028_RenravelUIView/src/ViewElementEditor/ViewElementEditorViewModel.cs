/*
 * Provides the editor view model for a single view element definition, used to open existing
 * elements or create new ones from navigation parameters. It keeps two copies: the stored
 * definition fetched from the service, and a working clone that every wrapper property reads and
 * writes. Save writes the clone through the base editor, fetches the stored version again, and
 * re-clones it. Each tab hosts a component view model that is navigated into a Prism region and
 * handed this object as its SourceEditor. A ChangeMonitor watches the listed properties to mark
 * edits, and behavior events from the process editor refresh the behavior tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using Renravel.UI.View.ProcessEditor;
using Prism.Commands;
using Prism.Regions;
using Prism.Unity;

namespace Renravel.UI.View.ViewElementEditor
{
  /// <summary>
  /// Passed to each tab component as SourceEditor. The explicit interface members near the end
  /// forward IsSaving and CheckOut to the base editor.
  /// </summary>
  public class ViewElementEditorViewModel :
    EditorViewModelBase,
    IViewElementEditorViewModel,
    IViewElementEditorComponentSource,
    IModelEditorComponentSource<IViewElementDefinition>
  {
    /// <summary>
    /// Injected lookup used to re-read the stored definition by id in RefreshModel, TryRefresh and
    /// Save, and to resolve the base element for a new derived element.
    /// </summary>
    private readonly IViewElementDefinitionService _viewElementDefinitionService;
    /// <summary>
    /// True whenever the working copy has a BasedOn element; UpdateHelperDisplayProperties
    /// recomputes it on every load.
    /// </summary>
    private bool _isDerived;
    /// <summary>
    /// Set only in InitializeModel from the navigation LibraryId; Save uses it to rebuild the
    /// namespace.
    /// </summary>
    private ILibraryDefinition _libraryDefinition;
    private string _namespace;
    /// <summary>
    /// Holds the extension with a leading dot when non-empty, as built by
    /// UpdateNamespaceHelperFields, e.g. ".Forms" for extension "Forms", or "" for none.
    /// </summary>
    private string _namespaceExtension;
    private string _namespaceRoot;
    /// <summary>
    /// Stored version of the element; it is never edited here, and the working copy is always a
    /// clone of it or a newly built definition.
    /// </summary>
    private IViewElementDefinition _originalViewElementDefinition;
    /// <summary>
    /// Working copy that all wrapper properties and tab components edit; replaced only through
    /// SetViewElementDefinition.
    /// </summary>
    private IViewElementDefinition _viewElementDefinition;
    private DelegateCommand _addBehaviorCommand;
    private DelegateCommand<ProcessEntityDefinitionProperty> _editBehaviorCommand;
    private IEntityDataItem _selectedProperty;
    private ChangeMonitor _changeMonitor;
    private bool _showExpandedTab;
    private Dictionary<Identifier, IEntityDefinition> _viewElementDefinitionsWithPendingChanges;
    /// <summary>
    /// False when the base element is itself ignored on preview, which locks the local choice to
    /// true.
    /// </summary>
    private bool _isIgnoredPreviewAllowed;
    /// <summary>
    /// Local editor value; it reaches the model only in Save, and only while
    /// IsIgnoredPreviewAllowed is true.
    /// </summary>
    private bool _isIgnoredOnPreview;
    private string _categoryTag;
    /// <summary>
    /// Null until the first tab selection; UpdateViewElementTabDisplayedData and
    /// HandleProcessBehaviorChanged do nothing while it is null.
    /// </summary>
    private ModelEditorTabItem _selectedViewEditorEditorTabItem;

    /// <summary>
    /// Raised first in Save, before the namespace and preview flag are copied into the model and
    /// SaveComponent runs, so subscribers can still change ModelDefinition.
    /// </summary>
    public event EventHandler OnPreSaveEventHandler;

    public DelegateCommand AddBehaviorCommand
    {
      get
      {
        return _addBehaviorCommand;
      }
      set
      {
        if (Equals(_addBehaviorCommand, value))
          return;

        OnPropertyChanging("AddBehaviorCommand");
        _addBehaviorCommand = value;
        OnPropertyChanged("AddBehaviorCommand");
      }
    }

    public DelegateCommand<ProcessEntityDefinitionProperty> EditBehaviorCommand
    {
      get
      {
        return _editBehaviorCommand;
      }
      set
      {
        OnPropertyChanging("EditBehaviorCommand");
        if (Equals(EditBehaviorCommand, value))
          return;

        _editBehaviorCommand = value;
        OnPropertyChanged("EditBehaviorCommand");
      }
    }

    /// <summary>
    /// The base editor treats the working copy as the component it edits and saves.
    /// </summary>
    public override IEditableComponent EditableComponent
    {
      get
      {
        return ModelDefinition;
      }
    }

    public override bool IsEditDisabledByDefault
    {
      get
      {
        // Editing starts disabled when the definition reports a missing model, or when the base
        // class already disables it.
        return ModelDefinition.IsMissingModel || base.IsEditDisabledByDefault;
      }
    }

    public IEntityDataItem SelectedProperty
    {
      get
      {
        return _selectedProperty;
      }
      set
      {
        if (Equals(_selectedProperty, value))
          return;

        OnPropertyChanging("SelectedProperty");
        _selectedProperty = value;
        OnPropertyChanged("SelectedProperty");
      }
    }

    public ChangeMonitor ChangeMonitor
    {
      get
      {
        return _changeMonitor;
      }
      set
      {
        if (Equals(_changeMonitor, value))
          return;

        OnPropertyChanging("ChangeMonitor");
        _changeMonitor = value;
        OnPropertyChanged("ChangeMonitor");
      }
    }

    public bool ShowExpandedTab
    {
      get
      {
        return _showExpandedTab;
      }
      set
      {
        if (_showExpandedTab == value)
          return;

        OnPropertyChanging("ShowExpandedTab");
        _showExpandedTab = value;
        OnPropertyChanged("ShowExpandedTab");
      }
    }

    public string NamespaceRoot
    {
      get
      {
        // Lazily falls back to the library name when no root has been set; a later assignment or
        // UpdateNamespaceHelperFields overwrites it.
        if (_namespaceRoot.IsEmpty() && LibraryDefinition != null)
        {
          _namespaceRoot = LibraryDefinition.Name;
        }
        return _namespaceRoot;
      }
      set
      {
        if (string.Equals(_namespaceRoot, value))
          return;

        // DisplayNamespaceRoot only mirrors NamespaceRoot, so it is notified along with it.
        OnPropertyChanging("DisplayNamespaceRoot");
        OnPropertyChanging("NamespaceRoot");

        _namespaceRoot = value;
        OnPropertyChanged("DisplayNamespaceRoot");
        OnPropertyChanged("NamespaceRoot");
      }
    }

    public override string Title
    {
      get
      {
        // Reads the field directly, so the title follows whichever working copy was last
        // installed.
        return _viewElementDefinition.Name;
      }
    }

    public ILibraryDefinition LibraryDefinition
    {
      get
      {
        return ModelDefinition.LibraryDefinition;
      }
    }

    public string DisplayNamespaceRoot
    {
      get
      {
        return NamespaceRoot;
      }
    }

    public string NamespaceExtension
    {
      get
      {
        return _namespaceExtension;
      }
      set
      {
        if (string.Equals(_namespaceExtension, value))
          return;

        OnPropertyChanging("NamespaceExtension");

        _namespaceExtension = value;
        OnPropertyChanged("NamespaceExtension");
        // Every edit to the extension immediately rebuilds the model namespace from the model's
        // own library, then re-evaluates whether Save is enabled.
        ModelDefinition.Namespace = new NamespaceInfo(_namespaceExtension, LibraryDefinition, ModelDefinition.ModelType);

        SaveCommand.RaiseCanExecuteChanged();
      }
    }

    public IViewElementDefinition ModelDefinition
    {
      get
      {
        return _viewElementDefinition;
      }
      set
      {
        // These names cover every wrapper property that reads through ModelDefinition; a new
        // wrapper property needs an entry in both lists so bindings re-read it after the copy is
        // swapped.
        OnPropertyChanging("EditableComponent");
        OnPropertyChanging("IsEditDisabledByDefault");
        OnPropertyChanging("Title");
        OnPropertyChanging("LibraryDefinition");
        OnPropertyChanging("NamespaceRoot");
        OnPropertyChanging("DisplayNamespaceRoot");
        OnPropertyChanging("BaseViewElements");
        OnPropertyChanging("Description");
        OnPropertyChanging("ViewElementDisplayName");
        OnPropertyChanging("Name");
        OnPropertyChanging("LocalBehaviorParameterDataType");
        OnPropertyChanging("IsBuiltInElement");
        OnPropertyChanging("IsSystemElement");
        OnPropertyChanging("DefaultIcon");
        OnPropertyChanging("HoverIcon");
        OnPropertyChanging("IsAutoReferenced");
        OnPropertyChanging("BaseViewElementDefinition");
        OnPropertyChanging("ModelDefinition");

        if (Equals(_viewElementDefinition, value))
          return;

        // Installs the new copy and recomputes helper fields, the active tab and namespace parts
        // before the changed notifications go out.
        SetViewElementDefinition(value);

        OnPropertyChanged("EditableComponent");
        OnPropertyChanged("IsEditDisabledByDefault");
        OnPropertyChanged("Title");
        OnPropertyChanged("LibraryDefinition");
        OnPropertyChanged("NamespaceRoot");
        OnPropertyChanged("DisplayNamespaceRoot");
        OnPropertyChanged("BaseViewElements");
        OnPropertyChanged("Description");
        OnPropertyChanged("ViewElementDisplayName");
        OnPropertyChanged("Name");
        OnPropertyChanged("LocalBehaviorParameterDataType");
        OnPropertyChanged("IsBuiltInElement");
        OnPropertyChanged("IsSystemElement");
        OnPropertyChanged("DefaultIcon");
        OnPropertyChanged("HoverIcon");
        OnPropertyChanged("IsAutoReferenced");
        OnPropertyChanged("BaseViewElementDefinition");
        OnPropertyChanged("ModelDefinition");
      }
    }

    public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
    {
      get
      {
        return _viewElementDefinitionsWithPendingChanges;
      }
      set
      {
        OnPropertyChanging("ModelDefinitionsWithPendingChanges");

        if (Equals(ModelDefinitionsWithPendingChanges, value))
          return;

        _viewElementDefinitionsWithPendingChanges = value;
        OnPropertyChanged("ModelDefinitionsWithPendingChanges");
      }
    }

    public ObservableCollection<IViewElementDefinition> BaseViewElements
    {
      get
      {
        // Builds a new collection on every read from the static service instance, listing
        // candidate base elements for this definition in the current operating context; bindings
        // only re-read it when BaseViewElements is notified.
        return
          ViewElementDefinitionService.Current.FindNonDependentViewElementDefinitions(ModelDefinition,
            OperatingContext).ToObservable();
      }
    }

    public bool IsIgnoredPreviewAllowed
    {
      get
      {
        return _isIgnoredPreviewAllowed;
      }
      // Only UpdateIsIgnoredProperties changes this, so it always reflects the current base
      // element.
      private set
      {
        if (_isIgnoredPreviewAllowed == value)
          return;

        OnPropertyChanging("IsIgnoredPreviewAllowed");
        _isIgnoredPreviewAllowed = value;
        OnPropertyChanged("IsIgnoredPreviewAllowed");
      }
    }


    public bool IsIgnoredOnPreview
    {
      get
      {
        return _isIgnoredOnPreview;
      }
      set
      {
        if (_isIgnoredOnPreview == value)
          return;

        OnPropertyChanging("IsIgnoredOnPreview");
        _isIgnoredOnPreview = value;
        OnPropertyChanged("IsIgnoredOnPreview");
      }
    }

    public string Description
    {
      get
      {
        // This and the following wrapper properties write straight through to the working copy;
        // ChangeMonitor watches them to detect edits.
        return ModelDefinition.Description;
      }
      set
      {
        OnPropertyChanging("Description");

        if (string.Equals(Description, value))
          return;

        ModelDefinition.Description = value;
        OnPropertyChanged("Description");
      }
    }

    public string ViewElementDisplayName
    {
      get
      {
        return ModelDefinition.ViewElementDisplayName;
      }
      set
      {
        OnPropertyChanging("ViewElementDisplayName");

        if (string.Equals(ViewElementDisplayName, value))
          return;

        ModelDefinition.ViewElementDisplayName = value;
        OnPropertyChanged("ViewElementDisplayName");
      }
    }

    public string Name
    {
      get
      {
        return ModelDefinition.Name;
      }
      set
      {
        OnPropertyChanging("Name");

        if (string.Equals(Name, value))
          return;

        ModelDefinition.Name = value;
        OnPropertyChanged("Name");
      }
    }

    public ITypeDefinition LocalBehaviorParameterDataType
    {
      get
      {
        return ModelDefinition.LocalBehaviorParameterDataType;
      }
      set
      {
        OnPropertyChanging("LocalBehaviorParameterDataType");
        if (Equals(LocalBehaviorParameterDataType, value))
          return;

        ModelDefinition.LocalBehaviorParameterDataType = value;
        OnPropertyChanged("LocalBehaviorParameterDataType");
      }
    }

    public bool IsBuiltInElement
    {
      get
      {
        return ModelDefinition.IsBuiltInElement;
      }
      set
      {
        OnPropertyChanging("IsBuiltInElement");
        if (IsBuiltInElement == value)
          return;

        ModelDefinition.IsBuiltInElement = value;
        OnPropertyChanged("IsBuiltInElement");
      }
    }

    public bool IsSystemElement
    {
      get
      {
        return ModelDefinition.IsSystemElement;
      }
      set
      {
        OnPropertyChanging("IsSystemElement");
        if (IsSystemElement == value)
          return;

        ModelDefinition.IsSystemElement = value;
        OnPropertyChanged("IsSystemElement");
      }
    }

    public BitmapImage DefaultIcon
    {
      get
      {
        return ModelDefinition.DefaultIcon;
      }
      set
      {
        OnPropertyChanging("DefaultIcon");
        if (Equals(DefaultIcon, value))
          return;

        ModelDefinition.DefaultIcon = value;
        OnPropertyChanged("DefaultIcon");
      }
    }

    public BitmapImage HoverIcon
    {
      get
      {
        return ModelDefinition.HoverIcon;
      }
      set
      {
        OnPropertyChanging("HoverIcon");
        if (Equals(HoverIcon, value))
          return;

        ModelDefinition.HoverIcon = value;
        OnPropertyChanged("HoverIcon");
      }
    }

    public bool IsAutoReferenced
    {
      get
      {
        return ModelDefinition.IsAutoReferenced;
      }
      set
      {
        OnPropertyChanging("IsAutoReferenced");
        if (IsAutoReferenced == value)
          return;

        ModelDefinition.IsAutoReferenced = value;
        OnPropertyChanged("IsAutoReferenced");
      }
    }

    public string Namespace
    {
      get
      {
        return _namespace;
      }
      set
      {
        if (string.Equals(_namespace, value))
          return;

        OnPropertyChanging("Namespace");

        _namespace = value;
        OnPropertyChanged("Namespace");
      }
    }

    public string CategoryTag
    {
      get
      {
        return _categoryTag;
      }
      set
      {
        if (string.Equals(_categoryTag, value))
          return;

        OnPropertyChanging("CategoryTag");

        _categoryTag = value;
        OnPropertyChanged("CategoryTag");
      }
    }

    public bool IsDerived
    {
      get
      {
        return _isDerived;
      }
      set
      {
        if (_isDerived == value)
          return;

        OnPropertyChanging("IsDerived");

        _isDerived = value;
        OnPropertyChanged("IsDerived");

        // Switching derivation on changes nothing else here; switching it off strips inherited
        // properties and clears the base. Loading a definition without a base while the flag was
        // true runs this on the new copy, where BasedOn is already null, so the base assignment
        // returns early.
        if (_isDerived)
          return;

        ModelDefinition.Properties.RemoveInheritedProperties();
        BaseViewElementDefinition = null;
      }
    }

    public IViewElementDefinition BaseViewElementDefinition
    {
      get
      {
        return ModelDefinition.BasedOn;
      }
      set
      {
        OnPropertyChanging("BaseViewElementDefinition");
        if (Equals(BaseViewElementDefinition, value))
          return;

        // RefreshProperties runs after BasedOn changes so the property list picks up what the new
        // base contributes.
        ModelDefinition.BasedOn = value;
        ModelDefinition.RefreshProperties();
        OnPropertyChanged("BaseViewElementDefinition");
      }
    }

    public ModelEditorTabItem SelectedViewEditorEditorTabItem
    {
      get
      {
        return _selectedViewEditorEditorTabItem;
      }
      set
      {
        if (Equals(_selectedViewEditorEditorTabItem, value))
        {
          return;
        }

        OnPropertyChanging("SelectedViewEditorEditorTabItem");
        _selectedViewEditorEditorTabItem = value;
        OnPropertyChanged("SelectedViewEditorEditorTabItem");
      }
    }

    public IProjectDefinition ProjectDefinition
    {
      get
      {
        // Always reads the static current project rather than state held by this editor.
        return MiriRa.Project.ProjectDefinition.Current;
      }
    }

    public ViewElementEditorViewModel(IViewElementEditorView view, IViewElementDefinitionService viewElementDefinitionService) : base(view)
    {
      _viewElementDefinitionService = viewElementDefinitionService;

      // Pairs AllocateResourcesAction, which creates the ChangeMonitor, with
      // ReleaseResourcesAction, which stops it.
      AutoCleanupAction(AllocateResourcesAction, ReleaseResourcesAction);
      // Only changes to the properties listed here count as edits; a new editable wrapper property
      // must be added to the list.
      ChangeMonitor.MonitorProperties(this, model => model.IsIgnoredOnPreview,
        model => model.IsIgnoredPreviewAllowed,
        model => model.Namespace,
        model => model.CategoryTag,
        model => model.IsDerived,
        model => model.BaseViewElementDefinition,
        model => model.Description,
        model => model.Name,
        model => model.ViewElementDisplayName,
        model => model.IsBuiltInElement,
        model => model.IsSystemElement,
        model => model.IsAutoReferenced,
        model => model.LocalBehaviorParameterDataType,
        model => model.DefaultIcon,
        model => model.HoverIcon
        );

      // Subscription to ChangeDetected is paired with its removal so the handler does not outlive
      // this editor.
      AutoCleanupAction(SetupModelPropertyChangeHandlers, TeardownModelPropertyChangeHandlers);
    }
    
    public void RefreshModel()
    {
      // When the stored definition no longer exists, the current working copy is kept and nothing
      // is refreshed.
      _originalViewElementDefinition = _viewElementDefinitionService.FindById(ModelDefinition.Id);
      if (_originalViewElementDefinition == null)
      {
        return;
      }

      ResetToOriginalSource();
      UpdateViewElementTabDisplayedData();
    }

    public void PerformPostSaveProcessing()
    {
      // Public entry point that only forwards to the base post-save processing.
      base.PerformPostSaveProcessing();
    }

    public override void InitializeModel(NavigationContext navigationContext)
    {
      // Decides between two paths: an existing element is cloned from its stored version, while an
      // unknown id builds a new definition from the navigation parameters.
      var navigationParameters = new ViewElementEditorNavigationParameters(navigationContext.Parameters);
      _libraryDefinition = LibraryDefinitionService.Current.FindById(navigationParameters.LibraryId);

      _originalViewElementDefinition = ViewElementDefinitionService.Current.FindById(navigationParameters.ViewElementId);
      if (_originalViewElementDefinition != null)
      {
        // Edits go to a clone, so the stored object stays untouched until Save.
        SetViewElementDefinition((IViewElementDefinition)_originalViewElementDefinition.Clone());
      }
      else
      {
        var basedOnViewElementId = navigationParameters.BasedOnViewElementId;

        IViewElementDefinition basedOnModel = null;
        if (navigationParameters.BasedOnViewElementId != null)
        {
          basedOnModel = _viewElementDefinitionService.FindById(basedOnViewElementId);
          // Set before any working copy exists; switching to true does not touch ModelDefinition.
          // SetViewElementDefinition then recomputes the flag from BasedOn, so a base id that
          // resolves to null ends up as not derived.
          IsDerived = true;
        }

        // The navigation ViewElementId is reused for both the element and its entity definition,
        // and the namespace is built from the navigation extension and the loaded library.
        SetViewElementDefinition(new ViewElementDefinition(navigationParameters.Name,
          navigationParameters.ViewElementId, _libraryDefinition.LibraryDco,
          new NamespaceInfo(navigationParameters.NamespaceExtension, _libraryDefinition, ModelType.ViewElement),
          new ViewElementEntityDefinition(string.Empty, navigationParameters.ViewElementId,
            _libraryDefinition.LibraryDco))
        {
          LocalDisplayFieldDetails = new ObservableCollection<ViewElementDisplayField>(),
          PropertyDefaultValues = new EntityDefinitionPropertyDefaultValueCollection(),
          BasedOn = basedOnModel,
          IsAutoReferenced = navigationParameters.IsAutoReferenced,
          IsBuiltInElement = navigationParameters.IsBuiltIn,
          IsSystemElement = navigationParameters.IsSystemElement,
          IsLocalIgnoredOnPreview = navigationParameters.IsIgnoredOnPreview
        });

        // A new element gets its category from the navigation parameters as a Category tag.
        ModelDefinition.Tags.Add(new Tag(navigationParameters.CategoryName, TagType.Category));

        // A new element counts as dirty straight away, because CanExecuteSaveCommand refuses to
        // save anything that is not dirty.
        IsDirty = true;
      }

      // Runs on both paths so that adding or removing entries in the property collection is
      // tracked as well as the scalar properties.
      ChangeMonitor.MonitorCollection<EntityDefinitionPropertyCollection, EntityDefinitionProperty>(ModelDefinition.Properties);
    }

    public void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedTabItem)
    {
      // Stored before navigating, because GetActiveRegionName and later refreshes look up the
      // region from this selection.
      SelectedViewEditorEditorTabItem = selectedTabItem;
      using (WaitCursor.StartWait())
      {
        switch (selectedTabItem.TabItemType)
        {
          case ModelEditorTabItemType.PropertyList:
            {
              // Each case navigates the tab's component into its region. The callback wires this
              // editor as SourceEditor, applies tab options, and refreshes the component with the
              // current working copy. Tab types without a case do nothing.
              NavigationService.Current.NavigateTo<ViewElementPropertyListEditorViewModel>(
                RegionManager,
                RegionNames.ModelEditorPropertyListTabRegion, view =>
                  {
                    view.SourceEditor = this;
                    view.DisplayAsTab = true;
                    view.Refresh(ModelDefinition);
                  });
              break;
            }
          case ModelEditorTabItemType.BehaviorList:
            {
              NavigationService.Current.NavigateTo<IViewElementBehaviorListEditorViewModel>(
                RegionManager, RegionNames.ModelEditorBehaviorListTabRegion, view =>
                  {
                    view.SourceEditor = this;
                    view.DisplayTemplateProcesses = false;
                    view.Refresh(ModelDefinition);
                  });
              break;
            }

          case ModelEditorTabItemType.Diagram:
            {
              // Unlike the other cases, this call does not pass RegionManager.
              NavigationService.Current.NavigateTo<IViewElementDetailDiagramViewModel>(
                RegionNames.ViewElementEditorDiagramTabRegion, view =>
                  {
                    view.SourceEditor = this;
                    view.Refresh(ModelDefinition);
                  });

              break;
            }

          case ModelEditorTabItemType.TagList:
            {
              NavigationService.Current.NavigateTo<IViewElementTagListEditorViewModel>(RegionManager,
                RegionNames.ModelEditorTagListTabRegion, view =>
                  {
                    view.SourceEditor = this;
                    view.Refresh(ModelDefinition);
                  });

              break;
            }

          case ModelEditorTabItemType.OptionList:
            {
              NavigationService.Current.NavigateTo<IOptionsEditorViewModel>(RegionManager, RegionNames.ViewElementEditorOptionsTabRegion,
                view =>
                {
                  view.SourceEditor = this;
                  // The options tab needs to know whether the local ignore-on-preview choice is
                  // locked by the base element.
                  view.IsIgnoredPreviewAllowed = IsIgnoredPreviewAllowed;
                  view.Refresh(ModelDefinition);
                });
              break;
            }
          case ModelEditorTabItemType.DisplayFieldList:
            {
              NavigationService.Current.NavigateTo<IDisplayFieldListEditorViewModel>(RegionManager, RegionNames.ViewElementEditorDisplayFieldListTabRegion,
                view =>
                  {
                    view.SourceEditor = this;
                    view.Refresh(ModelDefinition);
                  });
              break;
            }
        }
      }
    }

    public void Save()
    {
      // IsSaving stays true for the whole save, including the reload of the stored version.
      IsSaving = true;
      if (OnPreSaveEventHandler != null)
      {
        OnPreSaveEventHandler(this, EventArgs.Empty);
      }

      // Rebuilt from the stored extension and the library loaded in InitializeModel, so the saved
      // namespace matches the editor fields.
      ModelDefinition.Namespace = new NamespaceInfo(_namespaceExtension, _libraryDefinition,
        ModelDefinition.ModelType);
      OnPropertyChanged("Namespace");

      // While the base forces ignore-on-preview, the forced value is not written as the element's
      // local setting.
      if (IsIgnoredPreviewAllowed)
      {
        ModelDefinition.IsLocalIgnoredOnPreview = IsIgnoredOnPreview;
      }

      SaveComponent();
      // Paused so that swapping in the freshly stored copy is not detected as a user edit and does
      // not mark the editor dirty again.
      ChangeMonitor.Pause();

      // After saving, the working copy is replaced by a clone of what the service now returns, so
      // later edits start from the saved state.
      _originalViewElementDefinition = _viewElementDefinitionService.FindById(ModelDefinition.Id);
      ResetToOriginalSource();

      ChangeMonitor.Resume();
      IsSaving = false;
    }

    /// <summary>
    /// Saving is only possible when the editor is dirty and not locked, the name is not blank, and
    /// this is the latest version. For example, dirty, unlocked, named "Grid" and latest gives
    /// true; the same with name "  " gives false.
    /// </summary>
    public bool CanExecuteSaveCommand(bool ignoreDirty)
    {
      if (!ignoreDirty && !IsDirty)
      {
        return false;
      }

      if (!IsDirty || IsLocked || string.IsNullOrWhiteSpace(Name) || !IsLatestVersion)
      {
        return false;
      }

      return true;
    }

    protected override void UpdateModel(IModelDefinition updateFromSource)
    {
      // Merges the incoming definition into the working copy, then recomputes helper fields, the
      // active tab and the namespace parts.
      ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);
      UpdateViewElement();
    }

    protected override bool IsNavigationTarget(NavigationContext navigationContext)
    {
      var currentNavigationParameters = new ViewElementEditorNavigationParameters(navigationContext.Parameters);
      // An editor is reused for navigation only when it already shows the same element id.
      return ModelDefinition.Id == currentNavigationParameters.ViewElementId;
    }

    protected override bool CanExecuteSaveCommand()
    {
      return CanExecuteSaveCommand(false);
    }

    protected override void ExecuteSaveCommand()
    {
      Save();
    }

    protected override bool TryRefresh()
    {
      _originalViewElementDefinition = _viewElementDefinitionService.FindById(ModelDefinition.Id);
      if (_originalViewElementDefinition == null)
      {
        // Returns false when the stored definition no longer exists, leaving the working copy as
        // it is.
        return false;
      }

      ResetToOriginalSource();
      return true;
    }

    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();
      // Both commands navigate to the process editor and then close this editor.
      AddBehaviorCommand =
        new DelegateCommand(AddBehaviorCommandExecute);
      EditBehaviorCommand =
        new DelegateCommand<ProcessEntityDefinitionProperty>(EditBehaviorCommandExecute);
    }

    protected override void ConfigureEvents()
    {
      base.ConfigureEvents();

      // Each subscription is paired with its unsubscribe; all three behavior events lead to
      // HandleProcessBehaviorChanged.
      AutoCleanupAction(() => CompositeEventBase<BehaviorAddedEvent, BehaviorAddedEventData>.SubscribeUsing(
        HandleBehaviorAddedEvent), CompositeEventBase<BehaviorAddedEvent, BehaviorAddedEventData>.UnsubscribeFrom);

      AutoCleanupAction(() => CompositeEventBase<BehaviorDeletedEvent, BehaviorDeletedEventData>.SubscribeUsing(
        HandleBehaviorDeletedEvent), CompositeEventBase<BehaviorDeletedEvent, BehaviorDeletedEventData>.UnsubscribeFrom);

      AutoCleanupAction(() => CompositeEventBase<BehaviorUpdatedEvent, BehaviorUpdatedEventData>.SubscribeUsing(
        HandleBehaviorUpdatedEvent), CompositeEventBase<BehaviorUpdatedEvent, BehaviorUpdatedEventData>.UnsubscribeFrom);
    }

    protected override void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
      // A blank name blocks saving, so every name change re-evaluates the Save command.
      if (eventArgs.WasRaisedForProperty("Name"))
      {
        SaveCommand.RaiseCanExecuteChanged();
      }

      base.PropertyChangedHandler(sender, eventArgs);
    }

    /// <summary>
    /// Replaces the working copy without raising notifications; the ModelDefinition setter wraps
    /// this with them, while internal reloads call it directly.
    /// </summary>
    private void SetViewElementDefinition(IViewElementDefinition o)
    {
      _viewElementDefinition = o;
      UpdateViewElement();
    }

    private void UpdateViewElement()
    {
      // Helper properties are recomputed first, then the open tab is refreshed, then the namespace
      // parts are rewritten in their fields without notifications.
      UpdateHelperDisplayProperties();
      UpdateViewElementTabDisplayedData();
      UpdateNamespaceHelperFields(_viewElementDefinition.Namespace.NamespaceExtension);
    }

    /// <summary>
    /// Only the component in the currently active tab region is refreshed; other tabs are refreshed
    /// when they are next selected.
    /// </summary>
    private void UpdateViewElementTabDisplayedData()
    {
      if (SelectedViewEditorEditorTabItem == null)
      {
        return;
      }

      var regionName = GetActiveRegionName();

      var activeSelectedViewElementComponent =
        RegionManager.Regions[regionName].ActiveViews.OfType<IViewElementEditorComponentViewModel>().FirstOrDefault();
      if (activeSelectedViewElementComponent == null)
      {
        return;
      }

      activeSelectedViewElementComponent.Refresh(ModelDefinition);
    }

    private string GetActiveRegionName()
    {
      // The region names must match the ones used in HandleTabControlOnSelectionChanged, or the
      // wrong component, or none, is refreshed.
      switch (SelectedViewEditorEditorTabItem.TabItemType)
      {
        case ModelEditorTabItemType.BehaviorList:
          return RegionNames.ModelEditorBehaviorListTabRegion;
        case ModelEditorTabItemType.PropertyList:
          return RegionNames.ModelEditorPropertyListTabRegion;
        case ModelEditorTabItemType.Diagram:
          return RegionNames.ViewElementEditorDiagramTabRegion;
        case ModelEditorTabItemType.TagList:
          return RegionNames.ModelEditorTagListTabRegion;
        case ModelEditorTabItemType.DisplayFieldList:
          return RegionNames.ViewElementEditorDisplayFieldListTabRegion;
        case ModelEditorTabItemType.OptionList:
          return RegionNames.ViewElementEditorOptionsTabRegion;
        default:
          return null;
      }
    }

    /// <summary>
    /// Callers must have a stored definition loaded; RefreshModel and TryRefresh return before this
    /// call when the lookup gives null.
    /// </summary>
    private void ResetToOriginalSource()
    {
      SetViewElementDefinition(
        (ViewElementDefinition)_originalViewElementDefinition.Clone());
    }

    private void UpdateNamespaceHelperFields(string @namespace)
    {
      // Splits a stored extension into root and extension. For example, extension "Forms" gives
      // _namespaceExtension ".Forms", and an empty extension gives "".
      var namespaceInfo = new NamespaceInfo(@namespace, LibraryDefinition, ModelType.ViewElement);
      _namespaceRoot = namespaceInfo.NamespaceRoot;

      var namespaceExtension = namespaceInfo.NamespaceExtension.IsNotEmpty()
        ? "."
        : string.Empty;

      _namespaceExtension = namespaceExtension + namespaceInfo.NamespaceExtension;
    }

    private void UpdateHelperDisplayProperties()
    {
      // The category is the name of the first Category tag, or null when there is none.
      CategoryTag = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category).IfNotNull(tag => tag.TagName);
      IsDerived = _viewElementDefinition.BasedOn != null;
      // Convert.ToString gives an empty string when the model namespace is null.
      Namespace = Convert.ToString(ModelDefinition.Namespace);

      UpdateIsIgnoredProperties();
    }

    private void UpdateIsIgnoredProperties()
    {
      // For example, a base that is ignored on preview forces true and locks the choice; without
      // such a base the element's local flag is shown and can be edited.
      if (ModelDefinition.BasedOn != null && ModelDefinition.BasedOn.IsIgnoredOnPreview)
      {
        IsIgnoredOnPreview = true;
        IsIgnoredPreviewAllowed = false;
      }
      else
      {
        IsIgnoredOnPreview = ModelDefinition.IsLocalIgnoredOnPreview;
        IsIgnoredPreviewAllowed = true;
      }
    }


    private void EditBehaviorCommandExecute(ProcessEntityDefinitionProperty entityProperty)
    {
      // Opens the process editor for the behavior's process under this element's id, then closes
      // this editor.
      NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
        RegionNames.PrimaryWorkSpace,
        new ProcessEditorNavigationParameters(ModelDefinition.Id, entityProperty.ProcessDefinition.Id));
      ExecuteCloseCommand();
    }

    private void AddBehaviorCommandExecute()
    {
      // Passing only the owner id opens the process editor for a new behavior.
      NavigationService.Current.NavigateTo<ProcessEditorNavigationParameters, IProcessEditorViewModel>(
        RegionNames.PrimaryWorkSpace, new ProcessEditorNavigationParameters(ModelDefinition.Id));
      ExecuteCloseCommand();
    }

    private void HandleProcessBehaviorChanged(IProcessDefinition process)
    {
      // Events for behaviors owned by other models, or arriving while a tab other than the
      // behavior list is shown, are ignored.
      var modelDefinition = process.Owner;
      // Before a tab has been selected SelectedViewEditorEditorTabItem is null, and nothing is
      // refreshed.
      if (modelDefinition.ModelType != ModelDefinition.ModelType || !Equals(modelDefinition, ModelDefinition) ||
        SelectedViewEditorEditorTabItem?.TabItemType != ModelEditorTabItemType.BehaviorList)
        return;

      UpdateViewElementTabDisplayedData();
    }

    private void HandleBehaviorUpdatedEvent(BehaviorUpdatedEventData eventData)
    {
      HandleProcessBehaviorChanged(eventData.Behavior);
    }

    private void HandleBehaviorAddedEvent(BehaviorAddedEventData eventData)
    {
      HandleProcessBehaviorChanged(eventData.Behavior);
    }

    private void HandleBehaviorDeletedEvent(BehaviorDeletedEventData eventData)
    {
      HandleProcessBehaviorChanged(eventData.Behavior);
    }

    /// <summary>
    /// Explicitly implemented so tab components can read and set the base editor's saving state.
    /// </summary>
    bool IModelEditorComponentSource<IViewElementDefinition>.IsSaving
    {
      get
      {
        return IsSaving;
      }
      set
      {
        IsSaving = value;
      }
    }

    void IModelEditorComponentSource<IViewElementDefinition>.CheckOut()
    {
      // Forwards the component's check-out request to the base editor.
      CheckOut();
    }

    private void AllocateResourcesAction()
    {
      // A new monitor is created on each allocation, so the change handler must be attached after
      // it.
      ChangeMonitor = new ChangeMonitor(this);
    }

    private void ReleaseResourcesAction()
    {
      ChangeMonitor.StopMonitoring();
    }

    private void SetupModelPropertyChangeHandlers()
    {
      // Subscribes to ChangeDetected on the current monitor instance; the teardown removes it
      // again.
      ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent;
    }

    private void TeardownModelPropertyChangeHandlers()
    {
      ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent;
    }
  }
}
