/*
 * Edits one entity definition in a tabbed editor: it loads or creates the definition from
 * navigation parameters, exposes its name, description, namespace, base entity and derivation
 * state for binding, routes tab selections to region navigation of sub-editors, and validates and
 * saves. The first InitializeModel call goes through OnNavigationContextEstablished, which either
 * clones the stored definition from the entity service or builds a new one marked dirty and never
 * saved. Later navigations refresh only when the service timestamp has moved on and there are no
 * unsaved edits. Every model replacement passes through UpdateProperties, which swaps the shared
 * modelDefinition field under a lock and then recomputes IsDerived, the visible tab's views and
 * the namespace split. Save validates data entries and hands off to a save helper whose callback,
 * OnPostSaveAction, persists pending definitions and reloads from the service with the change
 * monitor paused.
 */
namespace Renravel.UI.View.EntityEditor
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;

    using Renravel.Common.Collection;
    using Renravel.Common.Events;
    using Renravel.Common.Identifiers;

    using Dal.Interface;
    using Dal.Interface.DataCarrier.Project;

    using DataManagement.Common.View.DataEditor;

    using MiriRa.Data;
    using MiriRa.Events;

    using Infrastructure;
    using Infrastructure.Composition;
    using Infrastructure.Navigation;
    using Infrastructure.UserInterface;

    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Process;
    using MiriRa.Project;
    using MiriRa.QueryService;
    using MiriRa.Taxonomy;
    using MiriRa.TypeDefinition;

    using Prism.Commands;
    using Prism.Events;
    using Prism.Regions;

    using ProcessEditor;

    using UI.Common.UserControls;
    using UI.Common.UserControls.EntityEditorComponent;


    using View;
    using Renravel.Common;
    #endregion

    public class EntityEditorViewModel : EditorViewModelBase, IEntityEditorViewModel, IEntityEditorComponentSource
    {
        #region Fields
        /// <summary>
        /// Source of lookups by id, the LastUpdateTimestamp used for refresh decisions, base entity
        /// candidates and enumeration key rules.
        /// </summary>
        private readonly IEntityDefinitionService entityDefinitionService;
        private readonly ILibraryDefinitionService libraryDefinitionService;

        /// <summary>
        /// Held as weak references so this editor does not keep process editors alive; only live,
        /// non-disposed targets are seen through ActiveProcessEditors.
        /// </summary>
        private readonly List<NullableWeakReference<IProcessEditorViewModel>> activeProcessEditors;

        /// <summary>
        /// Backing field shared by both the ModelDefinition and EntityDefinition setters;
        /// UpdateProperties briefly sets it to null when swapping in a different instance.
        /// </summary>
        private IEntityDefinition modelDefinition;
        private ObservableCollection<SimpleEntityDefinitionProperty> enumerationEntryPropertyChoices;
        /// <summary>
        /// Kept apart from the model's own flag; UpdateLinkedProperties copies the model value in,
        /// and clearing it strips inherited properties and the base entity.
        /// </summary>
        private bool isDerived;
        /// <summary>
        /// Service timestamp at the last load or save, compared in InitializeModel to decide
        /// whether a reload is needed.
        /// </summary>
        private long cachedTimestamp;
        private ILibraryDefinition cachedLibraryDefinition;
        /// <summary>
        /// Memo for CanExecuteSaveCommand: null until a name or namespace difference is first seen;
        /// true means the change is blocked, and once set the stored answer is reused by later
        /// checks.
        /// </summary>
        private bool? cachedCanMoveImplementationToAbstractProject;
        /// <summary>
        /// Root and extension are split from the model's Namespace for display; the extension is
        /// held with a leading dot.
        /// </summary>
        private string namespaceRoot;
        private string namespaceExtension;
        private IOperatingContext operatingContext;
        /// <summary>
        /// The service's stored copy of the entity, while the editor works on a clone; it is the
        /// baseline for comparing name, namespace and enumeration key, and stays null for a
        /// brand-new entity.
        /// </summary>
        private IEntityDefinition cachedEntityDefinition;
        /// <summary>
        /// One-shot callback run at the end of InitializeModel and then cleared.
        /// </summary>
        private Action additionalInitializationAction;
        private Dictionary<Identifier, VersionControlStatus> processVersionControlStatusCollection;
        /// <summary>
        /// Backing delegate for OnPreSaveEventHandler; it is invoked at the start of
        /// OnPostSaveAction, before pending definitions are persisted.
        /// </summary>
        private EventHandler onPreSaveEventHandler;
        private bool hasNeverBeenSaved = false;
        /// <summary>
        /// Other definitions edited alongside this one, keyed by id; Save validates them and
        /// OnPostSaveAction saves and clears them.
        /// </summary>
        private Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges;
        private bool showExpandedTab;
        private IEntityDataItem selectedProperty;
        private ChangeMonitor changeMonitor;
        /// <summary>
        /// Deferred template-editor navigation set by ExternalEditTemplateRequest and run once in
        /// OnNavigatedTo.
        /// </summary>
        private Action externalEditRequestAction;
        private DelegateCommand<IEntityDefinition> navigateToMergedFromEntityCommand;
        private DelegateCommand deleteAllEnumerationsCommand;
        private bool isEntityEditorEnumerationEntryPropertyComboBoxEnabled = false;
        private bool isBehaviorTemplateTabSelected = false;
        /// <summary>
        /// Null until a tab is selected; RefreshPropertyList does nothing while it is null.
        /// </summary>
        private ModelEditorTabItem selectedEntityEditorTabItem;

        /// <summary>
        /// Occurs right before the entity definition is saved.
        /// Any updates done within handlers of this event
        /// will be persisted upon save.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler
        {
            // Handlers are combined into the single delegate field, so they run in subscription
            // order.
            add => this.onPreSaveEventHandler += value;
            remove => this.onPreSaveEventHandler -= value;
        }
        #endregion

        #region Properties
        public override IEditableComponent EditableComponent => this.ModelDefinition;

        /// <summary>
        /// The wrapper around the base context is created on first read and reused afterwards.
        /// </summary>
        public override IOperatingContext OperatingContext => this.operatingContext
            ?? (this.operatingContext = new EntityEditorOperatingContext(base.OperatingContext));

        public override bool HasNeverBeenSaved
        {
            get => this.hasNeverBeenSaved;

            set => this.SetProperty(ref this.hasNeverBeenSaved, value);
        }

        /// <summary>
        /// Like most members below, this dereferences ModelDefinition, so it needs a loaded model.
        /// </summary>
        public override string Title => this.ModelDefinition.Name;

        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get => this.modelDefinitionsWithPendingChanges;

            set => this.SetProperty(ref this.modelDefinitionsWithPendingChanges, value);
        }

        public string Description
        {
            get => this.ModelDefinition.Description;

            // Writes through to the model rather than to a field, so the value lives on the
            // definition and follows it when the model is replaced.
            set => this.SetProperty(this.ModelDefinition.Description, value, this.ModelDefinition, (definition, s) => definition.Description = s);
        }

        public bool ShowExpandedTab
        {
            get => this.showExpandedTab;

            set => this.SetProperty(ref this.showExpandedTab, value);
        }

        public IEntityDataItem SelectedProperty
        {
            get => this.selectedProperty;

            set => this.SetProperty(ref this.selectedProperty, value);
        }

        public ChangeMonitor ChangeMonitor
        {
            get => this.changeMonitor;

            set => this.SetProperty(ref this.changeMonitor, value);
        }

        public ILibraryDefinition LibraryDefinition => this.ModelDefinition.LibraryDefinition;

        public string Name
        {
            get => this.ModelDefinition.Name;

            set
            {
                // Both inheritance flags compare the entity name with the base name, so they are
                // announced around the write; the save command is re-evaluated because
                // CanExecuteSaveCommand rejects blank names.
                this.OnPropertyChanging(nameof(this.IsSameNameInheritance));
                this.OnPropertyChanging(nameof(this.HideInheritanceDetails));

                this.SetProperty(this.Name, value, this.ModelDefinition, (def, s) =>
                                                                            {
                                                                                def.Name = s;
                                                                                this.SaveCommand.RaiseCanExecuteChanged();

                                                                                this.OnPropertyChanged(nameof(this.IsSameNameInheritance));
                                                                                this.OnPropertyChanged(nameof(this.HideInheritanceDetails));
                                                                            });
            }
        }

        public ObservableCollection<IEntityDefinition> BaseEntities
        {
            // A new collection is built on every read. For a derived extended entity based on X
            // with extensions X1 and X2, the choices are [X, X1, X2]; for any other entity they
            // are the service's non-dependent definitions.
            get
            {
                if (this.IsExtendedEntity)
                {
                    var extendedEntityDefinition = (IExtendedEntityDefinition)this.ModelDefinition;
                    if (extendedEntityDefinition.IsDerived)
                    {
                        var derivableEntityDefinitions = new List<IEntityDefinition> { extendedEntityDefinition.BasedOn };
                        derivableEntityDefinitions.AddRange(this.entityDefinitionService.FindAllExtensions(extendedEntityDefinition.BasedOn, OperatingContext));
                        return derivableEntityDefinitions.ToObservable();
                    }
                }

                return this.entityDefinitionService.FindNonDependentEntityDefinitions(this.ModelDefinition, OperatingContext).ToObservable();
            }
        }

        public IEntityDefinition BaseEntity
        {
            get => this.ModelDefinition.BasedOn;

            set
            {
                // Update IsSameNameInheritance
                // These need to be set since the value of IsSameNameInheritance may change
                this.OnPropertyChanging(nameof(this.IsSameNameInheritance));

                // Update HideInheritanceDetails
                // These need to be set since the value of HideInheritanceDetails may change
                this.OnPropertyChanging(nameof(this.HideInheritanceDetails));

                // Only a real change refreshes the model's property set and the views of the
                // visible tab.
                if (this.SetProperty(this.BaseEntity, value, this.ModelDefinition, (entity, definition) => entity.BasedOn = definition))
                {
                    this.ModelDefinition.RefreshProperties();
                    this.RefreshPropertyList();

                    // Since the property list content is being refreshed, ensure the UI is updated with the new IsSameNameInheritance.
                    this.OnPropertyChanged(nameof(this.IsSameNameInheritance));

                    // Ensure the UI is updated with the new HideInheritanceDetails.
                    this.OnPropertyChanged(nameof(this.HideInheritanceDetails));
                }
            }
        }

        public bool IsDerived
        {
            get => this.isDerived;

            set
            {
                // The early return keeps notifications and the property stripping below from
                // running when nothing changed.
                if (this.isDerived == value)
                {
                    return;
                }

                // Update IsSameNameInheritance
                // These need to be set since the value of IsSameNameInheritance may change
                this.OnPropertyChanging(nameof(this.IsSameNameInheritance));

                // Update HideInheritanceDetails
                // These need to be set since the value of HideInheritanceDetails may change
                this.OnPropertyChanging(nameof(this.HideInheritanceDetails));

                this.SetProperty(ref this.isDerived, value);

                // IsDerived has been updated. Update the UI accordingly.
                this.OnPropertyChanged(nameof(this.IsSameNameInheritance));
                this.OnPropertyChanged(nameof(this.HideInheritanceDetails));

                // Assigning null runs the BaseEntity setter, which refreshes the model's
                // properties and the tab views again.
                if (!this.isDerived)
                {
                    // The entity no longer derives, so inherited properties and the base entity are removed.
                    this.ModelDefinition.Properties.RemoveInheritedProperties();
                    this.BaseEntity = null;
                }
            }
        }

        /// <summary>
        /// Holds ModelDefinition.
        /// </summary>
        public IEntityDefinition ModelDefinition
        {
            get => this.modelDefinition;

            // Every name that depends on the model is announced as changing before the swap, and
            // as changed only if SetProperty reports a new value. UpdateProperties then runs with
            // the field already holding the value, so its nested set of ModelDefinition finds no
            // change and the setter does not recurse further.
            set
            {
                this.OnPropertyChanging(nameof(this.EditableComponent));
                this.OnPropertyChanging(nameof(this.Title));
                this.OnPropertyChanging(nameof(this.Description));
                this.OnPropertyChanging(nameof(this.LibraryDefinition));
                this.OnPropertyChanging(nameof(this.NamespaceRoot));
                this.OnPropertyChanging(nameof(this.DisplayNamespaceRoot));
                this.OnPropertyChanging(nameof(this.Name));
                this.OnPropertyChanging(nameof(this.IsSameNameInheritance));
                this.OnPropertyChanging(nameof(this.HideInheritanceDetails));
                this.OnPropertyChanging(nameof(this.BaseEntities));
                this.OnPropertyChanging(nameof(this.BaseEntity));
                this.OnPropertyChanging(nameof(this.EntityDefinition));
                this.OnPropertyChanging(nameof(this.IsEditDisabledByDefault));
                this.OnPropertyChanging(nameof(this.RootDescription));
                this.OnPropertyChanging(nameof(this.Namespace));
                this.OnPropertyChanging(nameof(this.IsExtendedEntity));
                this.OnPropertyChanging(nameof(this.MergedFromEntityDefinition));
                this.OnPropertyChanging(nameof(this.ModelDefinition));

                if (this.SetProperty(ref this.modelDefinition, value))
                {
                    this.UpdateProperties(value);

                    this.OnPropertyChanged(nameof(this.EditableComponent));
                    this.OnPropertyChanged(nameof(this.Title));
                    this.OnPropertyChanged(nameof(this.Description));
                    this.OnPropertyChanged(nameof(this.LibraryDefinition));
                    this.OnPropertyChanged(nameof(this.NamespaceRoot));
                    this.OnPropertyChanged(nameof(this.DisplayNamespaceRoot));
                    this.OnPropertyChanged(nameof(this.Name));
                    this.OnPropertyChanged(nameof(this.IsSameNameInheritance));
                    this.OnPropertyChanged(nameof(this.HideInheritanceDetails));
                    this.OnPropertyChanged(nameof(this.BaseEntities));
                    this.OnPropertyChanged(nameof(this.BaseEntity));
                    this.OnPropertyChanged(nameof(this.EntityDefinition));
                    this.OnPropertyChanged(nameof(this.IsEditDisabledByDefault));
                    this.OnPropertyChanged(nameof(this.RootDescription));
                    this.OnPropertyChanged(nameof(this.Namespace));
                    this.OnPropertyChanged(nameof(this.IsExtendedEntity));
                    this.OnPropertyChanged(nameof(this.MergedFromEntityDefinition));
                    this.OnPropertyChanged(nameof(this.ModelDefinition));
                }
            }
        }

        public IEntityDefinition EntityDefinition
        {
            // Shares the modelDefinition field. Because the field is already assigned when
            // UpdateProperties runs, the ModelDefinition setter finds no change there, so besides
            // what UpdateLinkedProperties raises only these three names are announced.
            get => this.ModelDefinition;

            set
            {
                this.OnPropertyChanging(nameof(this.IsEditDisabledByDefault));
                this.OnPropertyChanging(nameof(this.RootDescription));
                this.OnPropertyChanging(nameof(this.EntityDefinition));

                if (this.SetProperty(ref this.modelDefinition, value))
                {
                    this.UpdateProperties(value);

                    this.OnPropertyChanged(nameof(this.IsEditDisabledByDefault));
                    this.OnPropertyChanged(nameof(this.RootDescription));
                    this.OnPropertyChanged(nameof(this.EntityDefinition));
                }
            }
        }

        public string NamespaceRoot
        {
            get
            {
                // When no root has been stored yet, it falls back to the library name and keeps
                // it.
                if (this.namespaceRoot.IsEmpty() && this.LibraryDefinition != null)
                {
                    this.namespaceRoot = this.LibraryDefinition.Name;
                }

                return this.namespaceRoot;
            }

            set
            {
                // Ordinal comparison, so a value that differs only in case still counts as a
                // change.
                if (string.Equals(this.namespaceRoot, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.DisplayNamespaceRoot));
                this.OnPropertyChanging(nameof(this.NamespaceRoot));

                this.namespaceRoot = value;

                this.OnPropertyChanged(nameof(this.DisplayNamespaceRoot));
                this.OnPropertyChanged(nameof(this.NamespaceRoot));
            }
        }

        public string NamespaceExtension
        {
            get => this.namespaceExtension;

            set
            {
                // Ordinal comparison; an equal value returns before the model is touched.
                if (string.Equals(this.namespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.NamespaceExtension));
                this.namespaceExtension = value;
                this.OnPropertyChanged(nameof(this.NamespaceExtension));
                // The model's Namespace is rebuilt from the raw value before the dot is added, so
                // for "Orders" the model receives NamespaceInfo("Orders", ...) while the field
                // becomes ".Orders", with a second pair of notifications.
                this.ModelDefinition.Namespace = new NamespaceInfo(this.namespaceExtension, this.LibraryDefinition, this.ModelDefinition.ModelType);

                if (!this.namespaceExtension.StartsWith("."))
                {
                    this.OnPropertyChanging(nameof(this.NamespaceExtension));
                    this.namespaceExtension = "." + this.namespaceExtension;
                    this.OnPropertyChanged(nameof(this.NamespaceExtension));
                }

                // A namespace change matters to CanExecuteSaveCommand, which compares it with the
                // cached definition.
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public Action AdditionalInitializationAction
        {
            get => this.additionalInitializationAction;

            set => this.SetProperty(ref this.additionalInitializationAction, value);
        }

        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        public DelegateCommand<IEntityDefinition> NavigateToMergedFromEntityCommand
        {
            get => this.navigateToMergedFromEntityCommand;

            set => this.SetProperty(ref this.navigateToMergedFromEntityCommand, value);
        }

        public DelegateCommand DeleteAllEnumerationsCommand
        {
            get => this.deleteAllEnumerationsCommand;

            set => this.SetProperty(ref this.deleteAllEnumerationsCommand, value);
        }

        public override bool IsEditDisabledByDefault => this.EntityDefinition.IsMissingModel || base.IsEditDisabledByDefault;

        public string RootDescription => this.EntityDefinition.RootDescription;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public ObservableCollection<SimpleEntityDefinitionProperty> EnumerationEntryPropertyChoices => this.enumerationEntryPropertyChoices ?? (this.enumerationEntryPropertyChoices = new ObservableCollection<SimpleEntityDefinitionProperty>());

        public NamespaceInfo Namespace
        {
            get => this.ModelDefinition.Namespace;

            // Writes straight to the model. PropertyChangedHandler reacts to this property's name
            // by splitting the new value into NamespaceRoot and NamespaceExtension.
            set
            {
                this.OnPropertyChanging(nameof(this.Namespace));

                if (this.Namespace == value)
                {
                    return;
                }

                this.ModelDefinition.Namespace = value;

                this.SaveCommand.RaiseCanExecuteChanged();
                this.OnPropertyChanged(nameof(this.Namespace));
            }
        }

        public string DisplayNamespaceRoot => this.NamespaceRoot;

        public bool IsExtendedEntity => this.ModelDefinition is IExtendedEntityDefinition;

        /// <summary>
        /// True for every extended entity; otherwise it needs a derived entity whose base has the
        /// same name, for example Customer based on Customer.
        /// </summary>
        public bool IsSameNameInheritance => this.IsExtendedEntity || (this.IsDerived && this.BaseEntity != null && this.BaseEntity.Name == this.Name);

        /// <summary>
        /// All four conditions must hold, including an implementation project; a plain derived
        /// entity never hides the inheritance details.
        /// </summary>
        public bool HideInheritanceDetails => this.IsExtendedEntity && this.IsDerived && this.BaseEntity.Name == this.Name && this.ProjectDefinition.ProjectType == ProjectType.Implementation;

        public bool IsEntityEditorEnumerationEntryPropertyComboBoxEnabled
        {
            get => this.isEntityEditorEnumerationEntryPropertyComboBoxEnabled;

            set => this.SetProperty(ref this.isEntityEditorEnumerationEntryPropertyComboBoxEnabled, value);
        }

        /// <summary>
        /// Returns a boolean to indicate whether the active tab is the Template editor tab
        /// </summary>
        public bool IsBehaviorTemplateTabSelected
        {
            get => this.isBehaviorTemplateTabSelected;

            set => this.SetProperty(ref this.isBehaviorTemplateTabSelected, value);
        }

        /// <summary>
        /// Holds base type information for merged extension entity definitions.
        /// </summary>
        public IEntityDefinition MergedFromEntityDefinition
        {
            get
            {
                if (this.IsExtendedEntity)
                {
                    return ((IExtendedEntityDefinition)this.ModelDefinition).MergedFrom;
                }

                return null;
            }
        }

        /// <summary>
        /// Holds the ModelEditorTabItem information of the entity editor tab control for information related to the tab
        /// currently in view.
        /// </summary>
        public ModelEditorTabItem SelectedEntityEditorTabItem
        {
            get => this.selectedEntityEditorTabItem;

            set => this.SetProperty(ref this.selectedEntityEditorTabItem, value);
        }

        public bool IsImplementationProject => this.ProjectDefinition.ProjectType == ProjectType.Implementation;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        protected Dictionary<Identifier, VersionControlStatus> ProcessVersionControlStatusCollection => this.processVersionControlStatusCollection ?? (this.processVersionControlStatusCollection = new Dictionary<Identifier, VersionControlStatus>());

        /// <summary>
        /// Filtered lazily, so dead or disposed editors drop out on each enumeration.
        /// </summary>
        private IEnumerable<IProcessEditorViewModel> ActiveProcessEditors => this.activeProcessEditors.Where(reference => reference.IsAlive && !reference.Target.IsDisposed).Select(reference => reference.Target);

        bool IModelEditorComponentSource<IEntityDefinition>.IsSaving
        {
            // Forwards the explicit interface member to the base IsSaving.
            get => this.IsSaving;

            set => this.IsSaving = value;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Both services are held for the life of the editor.
        /// </summary>
        public EntityEditorViewModel(IEntityEditorView view, IEntityDefinitionService entityDefinitionService, ILibraryDefinitionService libraryDefinitionService)
            : base(view)
        {
            this.entityDefinitionService = entityDefinitionService;
            this.libraryDefinitionService = libraryDefinitionService;

            this.activeProcessEditors = new List<NullableWeakReference<IProcessEditorViewModel>>();
            this.ModelDefinitionsWithPendingChanges = new Dictionary<Identifier, IEntityDefinition>();

            // The first action runs now, since the monitor is used on the next statement; the
            // second stops monitoring at cleanup.
            this.AutoCleanupAction(
                () => this.ChangeMonitor = new ChangeMonitor(this),
                () => this.ChangeMonitor.StopMonitoring());

            // Only edits to these four properties raise ChangeDetected; other edits are not
            // tracked by this monitor.
            this.ChangeMonitor.MonitorProperties(
                this,
                model => model.Name,
                model => model.Description,
                model => model.NamespaceExtension,
                model => model.BaseEntity);

            // Wire up the change detection handler
            this.AutoCleanupAction(
                () => this.ChangeMonitor.ChangeDetected += this.HandleChangeDetectedEvent,
                () => this.ChangeMonitor.ChangeDetected -= this.HandleChangeDetectedEvent);
        }
        #endregion

        #region Methods

        public void HandleEntityEditorTabControlOnSelectionChanged(ModelEditorTabItem selectedEntityEditorTabItem)
        {
            // The tab is stored before navigating because RefreshPropertyList and
            // OnCorrespondingProcessChanged read it.
            this.SelectedEntityEditorTabItem = selectedEntityEditorTabItem;
            using (WaitCursor.StartWait())
            {
                this.HandleEntityEditorTabItemSelectionCondition(selectedEntityEditorTabItem.TabItemType);
            }
        }

        public void ExternalEditTemplateRequest(Identifier processId)
        {
            // A null id is ignored. A second request made before the next navigation replaces the
            // first one.
            if (processId != null)
            {
                // When the view is not loaded yet, the tab flag is set at once so the template tab
                // shows when the view appears, and only the navigation waits; otherwise both wait
                // for OnNavigatedTo.
                if (!this.IsViewLoaded)
                {
                    this.IsBehaviorTemplateTabSelected = true;
                    this.externalEditRequestAction = () => this.NavigateToTemplateEditor(processId);
                }
                else
                {
                    this.externalEditRequestAction = () =>
                                    {
                                        this.IsBehaviorTemplateTabSelected = true;
                                        this.NavigateToTemplateEditor(processId);
                                    };
                }
            }
        }

        public override void InitializeModel(NavigationContext navigationContext)
        {
            var parameters = new EntityEditorNavigationParameters(navigationContext.Parameters);

            // Only the first call loads the model. Later calls reload only when the service has a
            // newer timestamp and the editor has no unsaved or never-saved edits.
            if (this.modelDefinition == null)
            {
                this.OnNavigationContextEstablished(parameters);
            }
            else
            {
                if (this.cachedTimestamp < this.entityDefinitionService.LastUpdateTimestamp)
                {
                    // Example: cached 5, service 7 and not dirty leads to a reload; if dirty, the
                    // edits are kept, but the timestamp below still becomes 7, so a later
                    // navigation reloads only after another service change.
                    if (!this.IsDirty && !this.HasNeverBeenSaved)
                    {
                        // Only update the view if anything changed.
                        this.ChangeMonitor.Pause();
                        // The monitor is paused so that the reload is not counted as a user edit.
                        this.TryRefresh();
                        this.ChangeMonitor.Resume();
                    }
                }
            }

            this.CacheLastUpdateTimestamp();

            if (this.AdditionalInitializationAction != null)
            {
                // The action may be long lived, therefore clear it once called so the instance does not maintain a reference
                // after the action has been called.
                this.AdditionalInitializationAction();
                this.AdditionalInitializationAction = null;
            }
        }

        public void Save()
        {
            using (WaitCursor.StartWait())
            {
                // IsSaving is reset on both the error path and the success path below.
                this.IsSaving = true;

                var validationResults = new List<ValidationResult>();
                // Placeholder entries and entries whose values are all null are skipped before
                // validation.
                validationResults.AddRange(EntityDefinitionService.Current.ValidateDataEntries(
                    this.EntityDefinition.DataEntries.Where(currentDataEntry => !currentDataEntry.IsPlaceHolder && currentDataEntry.DataValues.Any(dataValue => dataValue.Value != null))));

                // Pending definitions are checked only when the edited one is clean, and the loop
                // stops at the first pending definition with errors.
                if (validationResults.IsNullOrEmpty())
                {
                    foreach (IEntityDefinition pendingEntityDefinition in this.ModelDefinitionsWithPendingChanges.Values)
                    {
                        validationResults.AddRange(EntityDefinitionService.Current.ValidateDataEntries(
                            pendingEntityDefinition.DataEntries.Where(currentDataEntry => !currentDataEntry.IsPlaceHolder && currentDataEntry.DataValues.Any(dataValue => dataValue.Value != null))));

                        if (validationResults.IsNotEmpty())
                        {
                            break;
                        }
                    }
                }

                if (validationResults.IsNotEmpty())
                {
                    // Every error is shown in one dialog and nothing is saved.
                    var errorMessages = validationResults.Select(result => Convert.ToString(result.ErrorContent)).ToList();
                    ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Changes cannot be saved.", errorMessages, null, false);
                    this.IsSaving = false;
                    return;
                }

                // The helper calls OnPostSaveAction with the saved model id when its core save is
                // done.
                new RefactorableModelSaveHelper(this.OperatingContext).Save(this.EntityDefinition, this.OnPostSaveAction);
                this.IsSaving = false;
            }
        }

        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        public void RefreshModel()
        {
            // Reloads the stored copy, replaces the edited model with a fresh clone of it, and
            // moves the timestamp forward.
            this.cachedEntityDefinition = this.entityDefinitionService.FindById(this.ModelDefinition.Id);
            this.SynchronizeModel();
            this.CacheLastUpdateTimestamp();
        }

        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            // Dirty and locked check will not be performed if the caller is requesting to ignore the dirty check
            if (!ignoreDirty)
            {
                if (!this.IsDirty)
                {
                    return false;
                }
            }

            if (this.IsLocked || string.IsNullOrWhiteSpace(this.Name) || !this.IsLatestVersion)
            {
                return false;
            }

            // With no cached baseline, as for a new entity, the name, namespace and enumeration
            // key checks are skipped.
            if (this.cachedEntityDefinition != null)
            {
                // Name + Namespace Check
                if (this.cachedEntityDefinition.Name != this.ModelDefinition.Name ||
                    !this.cachedEntityDefinition.Namespace.Equals(this.ModelDefinition.Namespace))
                {
                    // Example: any locally implemented process that is not available in version
                    // control makes the helper return false, so the memo stores true and save
                    // stays disabled.
                    if (!this.cachedCanMoveImplementationToAbstractProject.HasValue)
                    {
                        this.cachedCanMoveImplementationToAbstractProject = !this.IsNameOrNamespaceChangeAllowedForEntitiesUsingBuildIn();
                    }

                    if (this.cachedCanMoveImplementationToAbstractProject == true)
                    {
                        return false;
                    }
                }

                // A changed enumeration key blocks save only when the service refuses the change.
                if (this.IsEnumerationKeyUpdated() && !this.entityDefinitionService.CanModifyEnumerationKey(this.ModelDefinition, this.OperatingContext, this.ProjectDefinition))
                {
                    return false;
                }
            }

            return true;
        }

        void IModelEditorComponentSource<IEntityDefinition>.CheckOut()
        {
            this.CheckOut();
        }

        protected override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The deferred request runs after the base navigation and is then cleared, so it runs
            // only once.
            if (this.externalEditRequestAction != null)
            {
                this.externalEditRequestAction();
                this.externalEditRequestAction = null;
            }
        }

        protected override bool TryRefresh()
        {
            // Returns false and leaves the model untouched when the service no longer has the
            // entity.
            this.cachedEntityDefinition = this.entityDefinitionService.FindById(this.ModelDefinition.Id);
            if (this.cachedEntityDefinition == null)
            {
                return false;
            }

            this.SynchronizeModel();
            return true;
        }

        /// <summary>
        /// Method to update the current model definition it's data based on a save.
        /// Parameters:
        /// updateFromSource => The model definition containing the data used to update the current model definition.
        /// </summary>
        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // The current instance is updated in place, so UpdateProperties finds the same
            // reference: there is no swap and no ModelDefinition notifications, only the
            // linked-property refresh.
            this.ModelDefinition.UpdateFrom(updateFromSource, this.OperatingContext);
            this.UpdateProperties(this.ModelDefinition);
        }

        protected override bool CanExecuteSaveCommand() => this.CanExecuteSaveCommand(false);

        protected override void ExecuteSaveCommand()
        {
            // Name conflicts are reported in a dialog before Save runs its data validation.
            if (this.ValidateEntityDefinition())
            {
                this.Save();
            }
        }

        protected override void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            // A namespace change is split again into root and extension; setting the extension
            // also writes a rebuilt Namespace back to the model.
            if (eventArgs.PropertyName == nameof(this.Namespace))
            {
                this.UpdateNamespaceRoot();
                this.OnPropertyChanged(nameof(this.NamespaceRoot));
                this.OnPropertyChanged(nameof(this.NamespaceExtension));
            }
            else if (eventArgs.WasRaisedForProperty(nameof(this.IsDirty), nameof(this.IsLocked), nameof(this.Name), nameof(this.IsLatestVersion)))
            {
                // If any of the affected properties are changed, the save command needs to be processed to see if it's enabled
                this.SaveCommand.RaiseCanExecuteChanged();
            }

            base.PropertyChangedHandler(sender, eventArgs);
        }


        protected override bool CanExecuteCloseCommand()
        {
            // Closing is blocked while any live process editor still holds a never-saved
            // definition.
            if (this.ActiveProcessEditors.Any(viewModel => viewModel.HasNeverBeenSaved))
            {
                return false;
            }

            return base.CanExecuteCloseCommand();
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            this.NavigateToMergedFromEntityCommand = new DelegateCommand<IEntityDefinition>(this.OnNavigateToMergedFromEntity);
        }

        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // Handle behavior events
            this.AutoCleanupAction(
               () => BehaviorAddedEvent.SubscribeUsing(this.OnLocalBehaviorAdded), BehaviorAddedEvent.UnsubscribeFrom);
            this.AutoCleanupAction(
               () => BehaviorDeletedEvent.SubscribeUsing(this.OnLocalBehaviorDeleted), BehaviorDeletedEvent.UnsubscribeFrom);
            this.AutoCleanupAction(
               () => BehaviorUpdatedEvent.SubscribeUsing(this.OnLocalBehaviorUpdated), BehaviorUpdatedEvent.UnsubscribeFrom);
        }
        protected override void OnActiveChanged()
        {
            base.OnActiveChanged();
            // The close command is re-evaluated because activation may change what
            // CanExecuteCloseCommand returns.
            this.CloseCommand.RaiseCanExecuteChanged();
        }

        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var parameters = new EntityEditorNavigationParameters(navigationContext.Parameters);
            // This instance is reused for navigation requests that target the same entity id.
            return this.ModelDefinition.Id == parameters.EntityId;
        }

        /// <summary>
        /// Trace for a reloaded clone: the field is set to null, the ModelDefinition setter sees a
        /// change and calls back into this method, and the lock is re-entered on the same thread,
        /// which Monitor allows. The nested call now finds the same reference, so the setter finds
        /// nothing to do. UpdateLinkedProperties therefore runs once in the nested call and once
        /// more here.
        /// </summary>
        private void UpdateProperties(IEntityDefinition o)
        {
            // A reloaded clone has the id of the model it replaces, which the setter's equality
            // check counts as unchanged, so the old instance is let go first. The background
            // version-control status update reads the model under this lock, so it never finds
            // none in between.
            lock (this.editorSynchronizationLockObject)
            {
                if (!ReferenceEquals(this.modelDefinition, o))
                {
                    this.modelDefinition = null;
                }

                this.ModelDefinition = o;
            }

            this.UpdateLinkedProperties(this.ModelDefinition);
        }

        /// <summary>
        /// When core save process is complete, run additional reference processors in place
        /// </summary>
        /// <param name="modelId">Identifier for the saved model definition</param>
        private void OnPostSaveAction(Identifier modelId)
        {
            // Publish onPreSaveEventHandler before persisting changes.
            this.onPreSaveEventHandler?.Invoke(this, EventArgs.Empty);

            // This runs after the pre-save handlers, so their updates are included, and before the
            // enumeration key is read.
            this.PersistPendingChanges();

            // Captured before RefreshModel replaces the cached baseline, after which the keys
            // would always match.
            var isEnumerationKeyUpdated = this.IsEnumerationKeyUpdated();

            // Rebuild the namespace when a localization specific library definition is selected
            if (this.LibraryDefinition.LocalizationCountryCode.IsNotEmpty())
            {
                // Rebuilds the namespace from its own parts; the notification is raised explicitly
                // so listeners see it even if the setter returned early on equality.
                this.Namespace = new NamespaceInfo(this.Namespace.NamespaceExtension, this.Namespace.LibraryDefinition, this.Namespace.ModelType);
                this.OnPropertyChanged(nameof(this.Namespace));
            }

            // If the enumeration key changed, update the enumeration entries before the post save processing
            if (isEnumerationKeyUpdated)
            {
                // With a changed key, the entries are updated and only post-save processing runs;
                // otherwise the component is saved by id.
                this.entityDefinitionService.UpdateEnumerationEntries(this.ModelDefinition, this.OperatingContext, this.ProjectDefinition);
                this.PerformPostSaveProcessing();
            }
            else
            {
                this.SaveComponent(modelId);
            }

            // The reload replaces the model with the saved state without counting it as an edit.
            this.ChangeMonitor.Pause();
            this.RefreshModel();
            this.ChangeMonitor.Resume();
        }

        private void OnCorrespondingProcessChanged(IProcessDefinition processDefinition)
        {
            // Only processes owned by an ancestor of this entity with the same model type are
            // relevant, and only the behavior and template tabs show them.
            if (processDefinition.Owner.ModelType == this.ModelDefinition.ModelType &&
                EntityDefinitionService.Current.FindAncestors(this.EntityDefinition).Any(ancestor => Equals(ancestor, processDefinition.Owner)))
            {
                if (this.SelectedEntityEditorTabItem.TabItemType == ModelEditorTabItemType.BehaviorList ||
                    this.SelectedEntityEditorTabItem.TabItemType == ModelEditorTabItemType.TemplateList)
                {
                    this.RefreshPropertyList();
                }
            }
        }

        private void UpdateLinkedProperties(IEntityDefinition entityDefinition)
        {
            // Loading a model that is not derived while the flag is true runs the IsDerived
            // setter, which strips inherited properties and clears the base on the newly loaded
            // model.
            this.IsDerived = entityDefinition.IsDerived;

            this.RefreshPropertyList();
            this.UpdateNamespaceRoot();
        }

        private void RefreshPropertyList()
        {
            // Only views in the region of the visible tab are refreshed; other tabs receive the
            // current model when they are next navigated to.
            if (this.SelectedEntityEditorTabItem != null)
            {
                var viewRegionName = this.GetModelEditorPropertyListRegionName();

                foreach (var entityEditorComponentViewModel in this.RegionManager.Regions[viewRegionName].Views.OfType<IEntityEditorComponentViewModel>())
                {
                    entityEditorComponentViewModel.Refresh(this.ModelDefinition);
                }
            }
        }

        private string GetModelEditorPropertyListRegionName()
        {
            // The behavior and template tabs use different regions even though both host the same
            // behavior list view model.
            switch (this.SelectedEntityEditorTabItem.TabItemType)
            {
                case ModelEditorTabItemType.BehaviorList:
                    return RegionNames.ModelEditorBehaviorListTabRegion;
                case ModelEditorTabItemType.PropertyList:
                    return RegionNames.ModelEditorPropertyListTabRegion;
                case ModelEditorTabItemType.Data:
                    return RegionNames.EntityEditorDataTabRegion;
                case ModelEditorTabItemType.Diagram:
                    return RegionNames.EntityEditorDiagramTabRegion;
                case ModelEditorTabItemType.EventList:
                    return RegionNames.EntityEditorEventListTabRegion;
                case ModelEditorTabItemType.TagList:
                    return RegionNames.ModelEditorTagListTabRegion;
                case ModelEditorTabItemType.TemplateList:
                    return RegionNames.EntityEditorTemplateListTabRegion;
                default:
                    return null;
            }
        }

        private void PersistPendingChanges()
        {
            // Save every model definition with pending changes.
            foreach (IEntityDefinition entityDefinition in this.ModelDefinitionsWithPendingChanges.Values.ToList())
            {
                this.SaveModelDefinitionWithPendingChanges(entityDefinition);
            }

            this.ModelDefinitionsWithPendingChanges.Clear();
        }

        private void SaveModelDefinitionWithPendingChanges(IEntityDefinition pendingEntityDefinition)
        {
            // Only a definition whose version control status allows change is saved; others are
            // dropped when the dictionary is cleared.
            VersionControlStatus componentVersionControlStatus = ProjectLocationService.Current.GetVersionControlStatusInfo(this.ProjectDefinition, pendingEntityDefinition).VersionControlStatus;
            if (componentVersionControlStatus.IsChangeAllowed())
            {
                LibraryDefinitionService.Current.SaveModel(pendingEntityDefinition, this.OperatingContext, this.ProjectDefinition);
            }
        }

        private void HandleEntityEditorTabItemSelectionCondition(ModelEditorTabItemType tabItemType)
        {
            // Each tab navigates its region and wires the sub-editor back to this editor before
            // refreshing it with the current model.
            switch (tabItemType)
            {
                case ModelEditorTabItemType.PropertyList:
                    NavigationService.Current.NavigateTo<IEntityPropertyListEditorViewModel>(
                        RegionNames.ModelEditorPropertyListTabRegion,
                        viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.DisplayAsTab = true;
                                viewModel.Refresh(this.ModelDefinition);
                            });
                    return;
                case ModelEditorTabItemType.BehaviorList:
                    NavigationService.Current.NavigateTo<IEntityBehaviorListEditorViewModel>(
                        RegionNames.ModelEditorBehaviorListTabRegion,
                        viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                // The same view model type serves the template tab, told apart by
                                // DisplayTemplateProcesses.
                                viewModel.DisplayTemplateProcesses = false;
                                viewModel.Refresh(this.ModelDefinition);
                            });
                    return;
                case ModelEditorTabItemType.TemplateList:
                    this.NavigateToTemplateEditor();
                    return;
                case ModelEditorTabItemType.Diagram:
                    NavigationService.Current.NavigateTo<IEntityDetailDiagramViewModel>(
                        RegionNames.EntityEditorDiagramTabRegion,
                        viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(this.ModelDefinition);
                            });

                    break;
                case ModelEditorTabItemType.TagList:

                    NavigationService.Current.NavigateTo<IEntityTagListEditorViewModel>(
                        RegionNames.ModelEditorTagListTabRegion,
                        viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(this.ModelDefinition);
                            });
                    break;
                case ModelEditorTabItemType.EventList:
                    NavigationService.Current.NavigateTo<IEventListEditorViewModel>(
                        RegionNames.EntityEditorEventListTabRegion,
                        viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.Refresh(this.ModelDefinition);
                            });
                    break;
                case ModelEditorTabItemType.Data:
                    // The data tab is keyed by entity id and its parent, list and relationship
                    // context is reset so that it shows top-level entries.
                    NavigationService.Current.NavigateTo<DataEditorNavigationParameters, DataManagement.Common.View.DataEditor.IDataEditorViewModel>(
                        this.RegionManager,
                        RegionNames.EntityEditorDataTabRegion,
                        new DataEditorNavigationParameters(this.EntityDefinition.Id),
                        viewModel =>
                            {
                                viewModel.SourceEditor = this;
                                viewModel.ParentDataEntry = null;
                                viewModel.ParentPropertyId = null;
                                viewModel.IsList = false;
                                viewModel.RelationshipType = DataValueColumnType.None;
                                viewModel.BreadcrumbPrefix = null;
                                viewModel.Refresh(this.EntityDefinition);
                            });
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Navigation to entity's template editor.
        /// </summary>
        /// <param name="processId">Optional parameter for requested process template</param>
        private void NavigateToTemplateEditor(Identifier processId = null)
        {
            NavigationService.Current.NavigateTo<IEntityBehaviorListEditorViewModel>(
                RegionNames.EntityEditorTemplateListTabRegion,
                viewModel =>
                    {
                        viewModel.SourceEditor = this;
                        viewModel.DisplayTemplateProcesses = true;
                        viewModel.Refresh(this.ModelDefinition);
                        // The behavior edit is handed to the sub-editor as its own one-shot
                        // initialization action rather than being run here.
                        if (processId != null)
                        {
                            viewModel.AdditionalInitializationAction = () => viewModel.ExternalEditBehaviorRequest(processId);
                        }
                    });
        }

        private void OnNavigationContextEstablished(EntityEditorNavigationParameters parameters)
        {
            // See if the entity definition has already been loaded
            var entityId = parameters.EntityId;
            this.cachedEntityDefinition = this.entityDefinitionService.FindById(entityId);
            // An existing entity is edited as a clone so the service's copy stays unchanged until
            // save, and the cached copy remains the comparison baseline.
            if (this.cachedEntityDefinition != null)
            {
                this.UpdateProperties((IEntityDefinition)this.cachedEntityDefinition.Clone());
                return;
            }

            this.cachedLibraryDefinition = this.libraryDefinitionService.FindById(parameters.LibraryId);

            // Create a new empty entity definition with the provided name and set the namespace
            var name = parameters.Name;

            var parentEntityId = parameters.BasedOnEntityId;
            IEntityDefinition parentEntityDefinition = null;
            // A base id marks the editor as derived before the model exists;
            // UpdateLinkedProperties later sets the flag again from the model's IsDerived.
            if (parentEntityId != null)
            {
                parentEntityDefinition = this.entityDefinitionService.FindById(parentEntityId);
                this.IsDerived = true;
            }

            // The new definition is built from the navigation parameters: name, namespace
            // extension in the chosen library, and optional base.
            var entityDefinition = new EntityDefinition(null, entityId, this.cachedLibraryDefinition.LibraryDco)
                                       {
                                           Name = name,
                                           Namespace = new NamespaceInfo(parameters.NamespaceExtension, this.cachedLibraryDefinition, ModelType.Entity),
                                           BasedOn = parentEntityDefinition
                                       };

            // We need to fill in the tag details here (version and token)
            entityDefinition.Tags.Add(new Tag(parameters.CategoryName, TagType.Category));
            entityDefinition.Refresh();

            this.UpdateProperties(entityDefinition);

            // Update the namespace root separately for an extended entity.
            this.UpdateNamespaceRoot();

            // Marking the editor dirty and never saved enables save and keeps InitializeModel from
            // reloading over the new entity.
            this.IsDirty = true;
            this.HasNeverBeenSaved = true;
        }

        private void CacheLastUpdateTimestamp()
        {
            this.cachedTimestamp = this.entityDefinitionService.LastUpdateTimestamp;
        }

        private void SynchronizeModel()
        {
            this.UpdateProperties((IEntityDefinition)this.cachedEntityDefinition.Clone());
        }

        private void UpdateNamespaceRoot()
        {
            // Assigning the extension also writes a rebuilt Namespace back to the model through
            // the NamespaceExtension setter.
            this.NamespaceRoot = this.ModelDefinition.Namespace.NamespaceRoot;
            this.NamespaceExtension = this.ModelDefinition.Namespace.NamespaceExtension;
        }

        private bool IsNameOrNamespaceChangeAllowedForEntitiesUsingBuildIn()
        {
            // Uses the cached copy when there is one, otherwise the edited model, as for a new
            // entity.
            var localProcessDefinitions = (this.cachedEntityDefinition ?? this.ModelDefinition).ProcessProperties
                .Where(property => property.IsLocalImplementation)
                .Select(property => property.ProcessDefinition)
                .ToList();

            if (localProcessDefinitions.Any())
            {
                // Returns false when any locally implemented process is not available in version
                // control; with no such processes the change is allowed.
                if (ProjectLocationService.Current.GetVersionControlStatuses(this.ProjectDefinition, localProcessDefinitions).Any(status => !status.Value.IsAvailable()))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsEnumerationKeyUpdated()
        {
            // With no baseline it returns false. A keyed set on the baseline that the model
            // dropped or re-keyed returns true; entries added to a model whose baseline had none
            // return true; both null returns false.
            if (this.cachedEntityDefinition != null)
            {
                if (this.cachedEntityDefinition.EnumerationEntries != null)
                {
                    if (this.ModelDefinition.EnumerationEntries == null ||
                        this.cachedEntityDefinition.EnumerationEntries.Key != this.ModelDefinition.EnumerationEntries.Key)
                    {
                        return true;
                    }
                }
                else if (this.ModelDefinition.EnumerationEntries != null)
                {
                    return true;
                }
            }

            return false;
        }

        private bool ValidateEntityDefinition()
        {
            // Three checks run in order, and the first failure shows its dialog and stops:
            // duplicate entity or enumeration name, the same name as the library, and a clash with
            // a query service name.
            if (EntityDefinitionService.Current.IsDuplicateName(this.ModelDefinition, this.OperatingContext))
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    $"An Entity or an Enumeration named {this.Name} already exists.",
                    "Enter a unique name and try again.");

                return false;
            }

            if (this.Name == this.LibraryDefinition.Name)
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    $"An Entity cannot be named the same as the Project ({this.Name}).",
                    "Enter a different name and try again.");

                return false;
            }

            if (QueryServiceDefinitionService.Current.IsDuplicateName(this.ModelDefinition.Name, this.LibraryDefinition, this.OperatingContext))
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Ok,
                    $"An Entity cannot be named {this.ModelDefinition.Name} since there is a Query Service named the same.",
                    "Enter a unique name and try again.");

                return false;
            }

            return true;
        }

        #endregion

        #region Event Handlers

        private void OnNavigateToMergedFromEntity(IEntityDefinition mergedFromEntityDefinition)
        {
            // A null argument is ignored.
            if (mergedFromEntityDefinition != null)
            {
                ModelNavigationService.Current.Navigate(mergedFromEntityDefinition, this.OperatingContext);
            }
        }

        private void OnLocalBehaviorUpdated(BehaviorUpdatedEventData response)
        {
            // All three behavior events are handled the same way, through
            // OnCorrespondingProcessChanged.
            this.OnCorrespondingProcessChanged(response.Behavior);
        }

        private void OnLocalBehaviorAdded(BehaviorAddedEventData response)
        {
            this.OnCorrespondingProcessChanged(response.Behavior);
        }

        private void OnLocalBehaviorDeleted(BehaviorDeletedEventData response)
        {
            this.OnCorrespondingProcessChanged(response.Behavior);
        }

        #endregion
    }
}
