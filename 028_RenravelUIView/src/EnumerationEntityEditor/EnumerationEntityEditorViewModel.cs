/*
 * Backs the editor for one enumeration definition. It keeps two copies of the definition: the
 * stored instance looked up from EntityDefinitionService, and a cloned working copy that every
 * bound property reads and writes. The first navigation either loads an existing definition or
 * builds a new one. Selecting a tab navigates the child editor for that tab into its region,
 * passing this view model as SourceEditor together with the working copy. Saving runs name checks,
 * then the refactoring-aware save helper, then reloads and re-clones the stored copy. It also
 * records the service timestamp, which InitializeModel later uses to decide whether to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.EntityEditorComponent;
using Renravel.UI.View.EntityEditor;
using Prism.Commands;
using Prism.Regions;


namespace Renravel.UI.View.EnumerationEntityEditor
{
    /// <summary>
    /// Child tab editors receive this instance as their SourceEditor, through the component-source
    /// interfaces.
    /// </summary>
    public class EnumerationEntityEditorViewModel : EditorViewModelBase, IEnumerationEntityEditorViewModel, IEntityEditorComponentSource,
        IModelEditorComponentSource<IEntityDefinition>
    {
        /// <summary>
        /// The working copy that bindings edit: a clone of m_SaveNamedModelDefinition, or a freshly
        /// built definition for a new enumeration. Most members dereference it without a null
        /// check, so they rely on InitializeModel having set it.
        /// </summary>
        private IEntityDefinition  m_EnumerationEntityDefinition;
        /// <summary>
        /// Set on the first tab selection, so the property list editor is navigated into its region
        /// only once per view model.
        /// </summary>
        private bool               m_IsInitialized;
        /// <summary>
        /// Snapshot of EntityDefinitionService.LastUpdateTimestamp, taken after loading and after
        /// saving. InitializeModel compares it with the service's current value to detect
        /// definitions changed elsewhere.
        /// </summary>
        private long               m_LastUpdateTimestamp;
        /// <summary>
        /// Display value; when non-empty it carries a leading "." (see InternalSetNamespaceRoot).
        /// </summary>
        private string             m_NamespaceExtension;
        /// <summary>
        /// Display value; when empty, the getter fills it lazily from the library name.
        /// </summary>
        private string             m_NamespaceRoot;
        /// <summary>
        /// The definition as returned by the service. It is only cloned (ResetEntityDefinition,
        /// InitializeNewEnumeration) and is never edited through this view model.
        /// </summary>
        private IEntityDefinition  m_SaveNamedModelDefinition;
        private IEntityDataItem    m_SelectedProperty;
        private bool               m_ShowExpandedTab;

        /// <summary>
        /// Decides which region UpdateEditors refreshes.
        /// </summary>
        private ModelEditorTabItem          m_SelectedEntityEditorTabItem;
        private ChangeMonitor               m_ChangeMonitor;
        private Dictionary<Identifier,IEntityDefinition> m_ModelDefinitionsWithPendingChanges;

        public EnumerationEntityEditorViewModel(IEnumerationEntityEditorView view) : base(view)
        {
            // Each AutoCleanupAction call pairs a setup action with its matching teardown:
            // creating the monitor with stopping it, and subscribing with unsubscribing.
            this.AutoCleanupAction(() => ChangeMonitor = new ChangeMonitor(this),
                                   () => ChangeMonitor.StopMonitoring());
            // Only these four properties are registered with the monitor. A change the monitor
            // reports reaches HandleChangeDetectedEvent, which re-queries SaveCommand.
            this.ChangeMonitor.MonitorProperties(this,
                                                 model => model.Name,
                                                 model => model.Description,
                                                 model => model.NamespaceExtension,
                                                 model => model.BaseEnumeration);

            #region ChangeMonitor

            this.AutoCleanupAction(() => this.ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent,
                                   () => this.ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent);

            #endregion
        }

        #region PublicMethods

        /// <summary>
        /// Records the selection, then navigates the editor for the chosen tab type. The property
        /// list editor is loaded into its own region on the first call, whatever tab was picked.
        /// The PropertyList type has no case in the switch, so selecting it only records the
        /// selection.
        /// </summary>
        public void HandleTabControlOnSelectionChanged(ModelEditorTabItem selectedEntityEditorTabItem)
        {
            SelectedEntityEditorTabItem = selectedEntityEditorTabItem;

            if (!m_IsInitialized)
            {
                NavigationService.Current.NavigateTo<IEntityPropertyListEditorViewModel>(RegionManager,
                                                                                         RegionNames.ModelEditorPropertyListTabRegion,
                                                                                         v =>
                                                                                         {
                                                                                             v.SourceEditor    = this;
                                                                                             // The property list is shown in its own region, not
                                                                                             // as one of the selectable tabs.
                                                                                             v.DisplayAsTab    = false;
                                                                                             v.Refresh(ModelDefinition);
                                                                                         });
                m_IsInitialized = true;
            }

            // The wait cursor covers the tab navigation, which also refreshes the target editor
            // with the working copy.
            using (WaitCursor.StartWait())
            {
                switch (selectedEntityEditorTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.EnumerationList:
                        NavigationService.Current.NavigateTo<IEnumerationEntryListEditorViewModel>(RegionManager,
                                                                                                  RegionNames.EntityEditorEnumerationListTabRegion,
                                                                                                  v =>
                                                                                                  {
                                                                                                      v.SourceEditor    = this;
                                                                                                      v.Refresh(ModelDefinition);
                                                                                                  });

                        break;
                    case ModelEditorTabItemType.TagList:
                        NavigationService.Current.NavigateTo<IEntityTagListEditorViewModel>(RegionManager,
                                                                                            RegionNames.ModelEditorTagListTabRegion,
                                                                                            v =>
                                                                                            {
                                                                                                v.SourceEditor    = this;
                                                                                                v.Refresh(ModelDefinition);
                                                                                            });

                        break;
                    case ModelEditorTabItemType.Diagram:
                        // Unlike the other cases, this overload is not given RegionManager.
                        NavigationService.Current.NavigateTo<IEntityDetailDiagramViewModel>(RegionNames.EntityEditorDiagramTabRegion,
                                                                                            v =>
                                                                                            {
                                                                                                v.SourceEditor    = this;
                                                                                                v.Refresh(ModelDefinition);
                                                                                            });

                        break;
                }
            }
        }

        /// <summary>
        /// Dirtiness is checked first unless ignoreDirty is true; after that the editor must be
        /// unlocked, named and on the latest version. Example: dirty, unlocked, Name "Color",
        /// latest version gives true; the same state with Name "   " gives false; a clean editor
        /// gives false unless ignoreDirty is true.
        /// </summary>
        public bool CanExecuteSaveCommand(bool ignoreDirty)
        {
            if (!ignoreDirty && !this.IsDirty)
            {
                return false;
            }
            
            if (this.IsLocked ||
                string.IsNullOrWhiteSpace(this.Name)  ||
                !this.IsLatestVersion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards to the base implementation, which makes it callable through this class's public
        /// surface.
        /// </summary>
        public void PerformPostSaveProcessing()
        {
            base.PerformPostSaveProcessing();
        }

        /// <summary>
        /// Discards unsaved edits by re-reading the stored copy and cloning it again. The id must
        /// still be found in the service, because the result is cloned without a null check.
        /// </summary>
        public void RefreshModel()
        {
            m_SaveNamedModelDefinition = EntityDefinitionService.Current.FindById(this.EnumerationEntityDefinition.Id);
            ResetEntityDefinition();
            SetLastUpdateTimeStamp();
        }

        /// <summary>
        /// IsSaving brackets the whole save. OnPreSaveEventHandler subscribers run before anything
        /// is written.
        /// </summary>
        public void Save()
        {
            using (WaitCursor.StartWait())
            {
                this.IsSaving = true;

                OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);

                // With a localization country code set, the Namespace is rebuilt from its own
                // extension, library and model type. The root and extension bindings are then
                // notified so they re-read it.
                if (LibraryDefinition.LocalizationCountryCode.IsNotEmpty())
                {
                    this.EnumerationEntityDefinition.Namespace = new NamespaceInfo(this.EnumerationEntityDefinition.Namespace.NamespaceExtension,
                                                                                  this.EnumerationEntityDefinition.Namespace.LibraryDefinition,
                                                                                  this.EnumerationEntityDefinition.Namespace.ModelType);
                    this.OnPropertyChanged(nameof(this.NamespaceRoot));
                    this.OnPropertyChanged(nameof(this.NamespaceExtension));
                }

                // The helper receives ExecuteDefaultSave as the callback that performs the actual
                // save for the given identifier.
                new RefactorableModelSaveHelper(this.OperatingContext).Save(this.EnumerationEntityDefinition,
                                                                            t => { ExecuteDefaultSave(t); });

                this.IsSaving = false;
            }
        }

        /// <summary>
        /// On the first navigation the definition is loaded or built. On later navigations it is
        /// reloaded only when the service changed since the last snapshot and no local work would
        /// be lost. Example: snapshot 10, service now 12, not dirty, saved before: the editor
        /// refreshes. Dirty: the edits are kept. The snapshot is updated in every case.
        /// </summary>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            if (EnumerationEntityDefinition == null)
            {
                InitializeNewEnumeration(new EnumerationEntityEditorNavigationParameters(navigationContext.Parameters));
            }
            else
            {
                if (m_LastUpdateTimestamp < EntityDefinitionService.Current.LastUpdateTimestamp &&
                    !this.IsDirty &&
                    !this.HasNeverBeenSaved 
                   )
                {
                    // Pausing around the reload keeps the swap of the working copy from being
                    // reported as an edit.
                    this.ChangeMonitor.Pause();
                    TryRefresh();
                    this.ChangeMonitor.Resume();
                }
            }
            SetLastUpdateTimeStamp();
        }

        #endregion PublicMethods

        #region OverriddenMethods

        /// <summary>
        /// After the base handling, SaveCommand is re-queried so its enabled state follows the
        /// dirty flag.
        /// </summary>
        protected override void HandleChangeDetectedEvent(object sender, EventArgs eventArgs)
        {
            base.HandleChangeDetectedEvent(sender, eventArgs);
            this.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Returns false when the id is no longer in the service and leaves the working copy
        /// unchanged; m_SaveNamedModelDefinition is still overwritten with null in that case.
        /// </summary>
        protected override bool TryRefresh()
        {
            m_SaveNamedModelDefinition = EntityDefinitionService.Current.FindById(EnumerationEntityDefinition.Id);
            if (m_SaveNamedModelDefinition == null)
            {
                return false;
            }
            ResetEntityDefinition();
            return true;
        }

        protected override void ExecuteSaveCommand()
        {
            // A failed name check has already shown a warning, and nothing is saved.
            if (VerifyNameIsUnique())
            {
                this.Save();
            }
        }

        /// <summary>
        /// The command path never ignores dirtiness, so a clean editor cannot save through the
        /// command.
        /// </summary>
        protected override bool CanExecuteSaveCommand() =>
            CanExecuteSaveCommand(false);

        /// <summary>
        /// Returns true only when the requested EnumerationId equals the id being edited, so
        /// navigating to the same enumeration can reuse this editor.
        /// </summary>
        protected override bool IsNavigationTarget(NavigationContext navigationContext)
        {
            var nc = new EnumerationEntityEditorNavigationParameters(navigationContext.Parameters);
            return EnumerationEntityDefinition.Id == nc.EnumerationId;
        }

        protected override void UpdateModel(IModelDefinition updateFromSource)
        {
            // Merges the source into the working copy under the current operating context, then
            // refreshes the visible editors so they show the merged state.
            EnumerationEntityDefinition.UpdateFrom(updateFromSource, this.OperatingContext);
            this.UpdateEditors();
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // A null parameter is ignored, so binding the command to a null merged-from definition
            // does nothing.
            this.NavigateToMergedFromEnumerationCommand
                = new DelegateCommand<IEntityDefinition>(o =>
                                                         {
                                                             if (o != null)
                                                             {
                                                                 ModelNavigationService.Current.Navigate(o, this.OperatingContext);
                                                             }
                                                         });
        }

        #endregion OverriddenMethods

        #region PrivateMethods

        /// <summary>
        /// Sets the field without raising the property notifications that the public setter raises,
        /// then refreshes the editors. The load, reset and build paths use this.
        /// </summary>
        private void InternalSetEnumerationEntityDefinition(IEntityDefinition o)
        {
            m_EnumerationEntityDefinition = o;
            this.UpdateEditors();
        }
        
        /// <summary>
        /// After the base save writes the component, the stored copy is re-read and re-cloned so
        /// the working copy matches what was saved. Taking a new timestamp stops the next
        /// InitializeModel from treating this save as an outside change.
        /// </summary>
        private void ExecuteDefaultSave(Identifier o)
        {
            this.SaveComponent(o);

            // Paused so the reload after saving is not flagged as a user change.
            this.ChangeMonitor.Pause();
            m_SaveNamedModelDefinition = EntityDefinitionService.Current.FindById(this.EnumerationEntityDefinition.Id);
            ResetEntityDefinition();
            SetLastUpdateTimeStamp();
            this.ChangeMonitor.Resume();
        }

        /// <summary>
        /// Refreshes in two steps: first the editor in the selected tab's region, then the property
        /// list region whether or not it is selected. When the PropertyList tab is selected, both
        /// steps refresh the same region.
        /// </summary>
        private void UpdateEditors()
        {
            // For the Diagram tab or any unknown tab type, GetSelectedEditorRegionName returns
            // null, and no tab editor is refreshed here.
            if (SelectedEntityEditorTabItem != null)
            {
                var selectedEditorRegionName = GetSelectedEditorRegionName();
                // Takes the first active view in the region that implements
                // IEntityEditorComponentViewModel; if there is none, nothing is refreshed.
                var editor = selectedEditorRegionName == null
                                 ? null
                                 : RegionManager.Regions[selectedEditorRegionName].ActiveViews.OfType<IEntityEditorComponentViewModel>()
                                                .FirstOrDefault();

                editor?.Refresh(ModelDefinition);
            }

            // During initialization only the selected tab's editor is refreshed.
            if (this.IsInitializing)
            {
                return;
            }
            var entityPropertyListView
                = RegionManager.Regions[RegionNames.ModelEditorPropertyListTabRegion].ActiveViews
                               .OfType<IEntityEditorComponentViewModel>().FirstOrDefault();
            entityPropertyListView?.Refresh(ModelDefinition);
        }

        /// <summary>
        /// Callers must have a non-null SelectedEntityEditorTabItem, because this switch
        /// dereferences it.
        /// </summary>
        private string GetSelectedEditorRegionName()
        {
            switch (SelectedEntityEditorTabItem.TabItemType)
            {
                case ModelEditorTabItemType.PropertyList:
                    return RegionNames.ModelEditorPropertyListTabRegion;
                case ModelEditorTabItemType.TagList:
                    return RegionNames.ModelEditorTagListTabRegion;
                case ModelEditorTabItemType.EnumerationList:
                    return RegionNames.EntityEditorEnumerationListTabRegion;
                default:
                    return null;
            }
        }

        private void ResetEntityDefinition()
        {
            // Cloning keeps edits away from the instance the service returned.
            // m_SaveNamedModelDefinition must be non-null here.
            InternalSetEnumerationEntityDefinition(m_SaveNamedModelDefinition.Clone() as IEntityDefinition);
        }

        /// <summary>
        /// If the id is already stored, it loads a clone for editing and returns. Otherwise it
        /// builds a new definition: extended when MergedFromId is given, plain otherwise. It then
        /// applies the category tag and marks the editor as dirty and never saved.
        /// </summary>
        private void InitializeNewEnumeration(EnumerationEntityEditorNavigationParameters p)
        {
            var p_Id      = p.EnumerationId;
            var lib       = LibraryDefinitionService.Current.FindById(p.LibraryId);
            var p_Name    = p.Name;

            // A non-null lookup means the enumeration already exists, and it is edited rather than
            // created.
            m_SaveNamedModelDefinition = EntityDefinitionService.Current.FindById(p_Id);
            if (m_SaveNamedModelDefinition != null) // editing
            {
                InternalSetEnumerationEntityDefinition(m_SaveNamedModelDefinition.Clone() as EnumerationEntityDefinition);
                InternalSetNamespaceRoot(EnumerationEntityDefinition.Namespace.NamespaceExtension);
                return;
            }

            IEnumerationEntityDefinition enumeration;

            // A merged-from id makes this an extension of another enumeration, built from that id
            // and the library's LibraryDco.
            if (p.MergedFromId != null)
            {
                enumeration = new ExtendedEnumerationEntityDefinition(p_Name,
                                                                      p_Id,
                                                                      p.MergedFromId,
                                                                      lib.LibraryDco)
                              {
                                  Namespace = new NamespaceInfo(p.NamespaceExtension,
                                                                                lib,
                                                                                ModelType.EnumerationEntity)
                              };
            }
            else
            {
                enumeration = new EnumerationEntityDefinition(identifier:p_Id,
                                                              libraryDco:lib.LibraryDco)
                {
                    Name      = p_Name,
                    Namespace = new NamespaceInfo(p.NamespaceExtension, lib, ModelType.EnumerationEntity)
                };
            }

            // Extended enumerations skip this block, so they get no Description property and no
            // entry collection here. Plain ones get a required Description property and an entry
            // collection built on it.
            if (!(enumeration is IExtendedEntityDefinition))
            {
                // This will automatically create an EnumerationEntryCollection of required pair data
                enumeration.Properties.AddSimpleProperty(nameof(IModelDefinition.Description),
                                                         GuidIdentifier.NewGuid,
                                                         new EnumerationIndicatorTypeDefinition(),
                                                         isOptional:false);
                enumeration.CreateEnumerationEntryCollection(nameof(IModelDefinition.Description));
            }

            // At most one Category tag is kept: any existing one is removed before the new one is
            // added. Example: CategoryName "Status" leaves one Category tag, "Status".
            if (!p.CategoryName.IsNullOrEmpty())
            {
                var existingTag = enumeration.Tags.FirstOrDefault(t => t.TagType == TagType.Category);
                if (existingTag != null)
                {
                    enumeration.Tags.Remove(existingTag);
                }
                enumeration.Tags.Add(new Tag(p.CategoryName, TagType.Category));
            }

            // The new definition is refreshed before it becomes the working copy. The namespace
            // display values are then derived from it.
            enumeration.Refresh();
            InternalSetEnumerationEntityDefinition(enumeration);
            InternalSetNamespaceRoot(EnumerationEntityDefinition.Namespace.NamespaceExtension);

            // Being dirty lets CanExecuteSaveCommand pass its dirty check. HasNeverBeenSaved stops
            // InitializeModel from reloading over the unsaved definition.
            this.IsDirty = true;
            this.HasNeverBeenSaved = true;
        }

        private void SetLastUpdateTimeStamp() => 
            m_LastUpdateTimestamp = EntityDefinitionService.Current.LastUpdateTimestamp;

        /// <summary>
        /// Splits the namespace for display. Example: extension "Sales" sets NamespaceExtension to
        /// ".Sales" and NamespaceRoot to whatever NamespaceInfo derives; an empty extension gives
        /// "". Because this goes through the NamespaceExtension setter, the definition's Namespace
        /// is also reassigned there.
        /// </summary>
        private void InternalSetNamespaceRoot(string namespaceExtension)
        {
            var namespaceInfo      = new NamespaceInfo(namespaceExtension, this.LibraryDefinition, ModelType.EnumerationEntity);
            this.NamespaceRoot = namespaceInfo.NamespaceRoot;
            var separator          = namespaceInfo.NamespaceExtension.IsNotEmpty() ? "." : string.Empty;
            this.NamespaceExtension = separator + namespaceInfo.NamespaceExtension;
        }

        /// <summary>
        /// Three checks run in order, and the first failure shows its warning and returns false:
        /// the name is already used by an entity or enumeration; it equals the library name; or it
        /// matches a query service name.
        /// </summary>
        private bool VerifyNameIsUnique()
        {
            if (EntityDefinitionService.Current.IsDuplicateName(this.ModelDefinition, this.OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning,
                                                       $"An Entity or an Enumeration named " +
                                                       $"{this.Name} already exists.",
                                                       $"Enter a unique name and try again.");
                return false;
            }

            // Ordinal equality, so "inventory" passes when the library is named "Inventory".
            if (this.Name == LibraryDefinition.Name)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning,
                                                       $"An Enumeration cannot be named the same as the Project ({this.Name}).",
                                                       $"Enter a different name and try again.");
                return false;
            }

            if (QueryServiceDefinitionService.Current.IsDuplicateName(this.ModelDefinition.Name, LibraryDefinition, this.OperatingContext))
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Warning,
                                                       $"An Enumeration cannot be named {this.ModelDefinition.Name} since there is a Query Service " +
                                                       $"named the same.",
                                                       $"Enter a unique name and try again.");
                return false;
            }
            return true;
        }

        #endregion PrivateMethods

        #region PublicProperties

        /// <summary>
        /// All the listed properties read through this definition, so each one gets changing and
        /// changed notifications around the swap. When the new value equals the current one,
        /// nothing further is done after the changing notifications.
        /// </summary>
        public IEntityDefinition EnumerationEntityDefinition
        {
            get => m_EnumerationEntityDefinition;
            set
            {
                this.OnPropertyChanging(nameof(this.EditableComponent));
                this.OnPropertyChanging(nameof(this.Title));
                this.OnPropertyChanging(nameof(this.Description));
                this.OnPropertyChanging(nameof(this.RootDescription));
                this.OnPropertyChanging(nameof(this.LibraryDefinition));
                this.OnPropertyChanging(nameof(this.NamespaceRoot));
                this.OnPropertyChanging(nameof(this.BaseEnumeration));
                this.OnPropertyChanging(nameof(this.BaseEntity));
                this.OnPropertyChanging(nameof(this.Name));
                this.OnPropertyChanging(nameof(this.IsExtendedEnumeration));
                this.OnPropertyChanging(nameof(this.MergedFromEnumerationEntityDefinition));
                this.OnPropertyChanging(nameof(this.ModelDefinition));
                this.OnPropertyChanging(nameof(this.EnumerationEntityDefinition));

                if (Equals(m_EnumerationEntityDefinition, value))
                {
                    return;
                }

                this.InternalSetEnumerationEntityDefinition(value);

                this.OnPropertyChanged(nameof(this.EditableComponent));
                this.OnPropertyChanged(nameof(this.Title));
                this.OnPropertyChanged(nameof(this.Description));
                this.OnPropertyChanged(nameof(this.RootDescription));
                this.OnPropertyChanged(nameof(this.LibraryDefinition));
                this.OnPropertyChanged(nameof(this.NamespaceRoot));
                this.OnPropertyChanged(nameof(this.BaseEnumeration));
                this.OnPropertyChanged(nameof(this.BaseEntity));
                this.OnPropertyChanged(nameof(this.Name));
                this.OnPropertyChanged(nameof(this.IsExtendedEnumeration));
                this.OnPropertyChanged(nameof(this.MergedFromEnumerationEntityDefinition));
                this.OnPropertyChanged(nameof(this.ModelDefinition));
                this.OnPropertyChanged(nameof(this.EnumerationEntityDefinition));
            }
        }

        public IProjectDefinition ProjectDefinition => 
            MiriRa.Project.ProjectDefinition.Current;

        /// <summary>
        /// Reads from the working copy. The NamespaceRoot getter still allows for this being null.
        /// </summary>
        public ILibraryDefinition LibraryDefinition => 
            this.EnumerationEntityDefinition.LibraryDefinition;

        /// <summary>
        /// Writes go straight into the working copy. Comparison is ordinal, so a change of case
        /// alone counts as a change.
        /// </summary>
        public string Description
        {
            get => EnumerationEntityDefinition.Description;
            set
            {
                this.OnPropertyChanging(nameof(Description));

                if (string.Equals(this.Description, value, StringComparison.Ordinal))
                {
                    return;
                }

                EnumerationEntityDefinition.Description = value;

                this.OnPropertyChanged(nameof(Description));
            }
        }

        public string RootDescription => EnumerationEntityDefinition.RootDescription;

        public IEntityDataItem SelectedProperty
        {
            get => m_SelectedProperty;
            set
            {
                if (Equals(m_SelectedProperty, value))
                {
                    return;
                }
                this.OnPropertyChanging(nameof(SelectedProperty));
                m_SelectedProperty = value;
                this.OnPropertyChanged(nameof(SelectedProperty));
            }
        }

        public bool ShowExpandedTab
        {
            get => m_ShowExpandedTab;
            set
            {
                if (m_ShowExpandedTab == value)
                {
                    return;
                }
                this.OnPropertyChanging(nameof(ShowExpandedTab));
                m_ShowExpandedTab = value;
                this.OnPropertyChanged(nameof(ShowExpandedTab));
            }
        }

        /// <summary>
        /// Setting a base reassigns BasedOn and recomputes the definition's properties, then
        /// refreshes the editors so they show the result. Both names are notified because
        /// BaseEntity aliases this property.
        /// </summary>
        public IEntityDefinition BaseEnumeration
        {
            get => EnumerationEntityDefinition.BasedOn;
            set
            {
                this.OnPropertyChanging(nameof(this.BaseEntity));
                this.OnPropertyChanging(nameof(this.BaseEnumeration));

                if (object.Equals(this.BaseEnumeration, value))
                {
                    return;
                }

                EnumerationEntityDefinition.BasedOn = value;
                EnumerationEntityDefinition.RefreshProperties();

                UpdateEditors();

                this.OnPropertyChanged(nameof(this.BaseEntity));
                this.OnPropertyChanged(nameof(this.BaseEnumeration));
            }
        }

        // This property is needed so the standard EntityPropertyItemListEditorView will display this properly.
        // In all other cases this will be handled as an IEnumerationDefinition and not show up in EntityPropertyItemListEditorView.
        public IEntityDefinition BaseEntity
        {
            get => this.BaseEnumeration;
            set
            {
                OnPropertyChanging(nameof(this.BaseEntity));

                if (object.Equals(this.BaseEntity, value))
                {
                    return;
                }

                // Delegates to BaseEnumeration, which raises its own notifications and refreshes
                // the editors.
                this.BaseEnumeration = value;

                this.OnPropertyChanged(nameof(this.BaseEntity));
            }
        }

        /// <summary>
        /// SaveCommand is re-queried directly, because a blank Name disables saving.
        /// </summary>
        public string Name
        {
            get => this.EnumerationEntityDefinition.Name;
            set
            {
                this.OnPropertyChanging(nameof(Name));

                if (string.Equals(this.Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                EnumerationEntityDefinition.Name = value;
                this.SaveCommand.RaiseCanExecuteChanged();

                this.OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Tests for the concrete ExtendedEnumerationEntityDefinition class, not an interface.
        /// </summary>
        public bool IsExtendedEnumeration => this.EnumerationEntityDefinition is ExtendedEnumerationEntityDefinition;

        /// <summary>
        /// Null for plain enumerations; otherwise the definition this one was merged from.
        /// </summary>
        public IEntityDefinition MergedFromEnumerationEntityDefinition
        {
            get
            {
                if (this.IsExtendedEnumeration)
                {
                    return ((ExtendedEnumerationEntityDefinition)this.EnumerationEntityDefinition).MergedFrom;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets or sets the "source library system name" of the entity definition
        /// </summary>
        public string NamespaceRoot
        {
            get
            {
                // When the cached value is empty, it falls back to the library name and keeps that
                // value for later reads.
                if (this.m_NamespaceRoot.IsEmpty() && this.LibraryDefinition != null)
                {
                    this.m_NamespaceRoot = this.LibraryDefinition.Name;
                }
                return this.m_NamespaceRoot;
            }
            set
            {
                if (string.Equals(this.m_NamespaceRoot, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.OnPropertyChanging(nameof(NamespaceRoot));
                this.m_NamespaceRoot = value;

                this.OnPropertyChanged(nameof(NamespaceRoot));
            }
        }

        /// <summary>
        /// Besides updating the display value, the setter rebuilds the definition's Namespace from
        /// the stored value and re-queries SaveCommand.
        /// </summary>
        public string NamespaceExtension
        {
            get => this.m_NamespaceExtension;
            set
            {
                if (string.Equals(this.m_NamespaceExtension, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.OnPropertyChanging(nameof(this.NamespaceExtension));

                this.m_NamespaceExtension = value;

                this.OnPropertyChanged(nameof(this.NamespaceExtension));
                EnumerationEntityDefinition.Namespace = new NamespaceInfo(this.m_NamespaceExtension,
                                                                         this.LibraryDefinition,
                                                                         ModelType.EnumerationEntity);
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Plain notifying property; UpdateEditors and GetSelectedEditorRegionName read it.
        /// </summary>
        public ModelEditorTabItem SelectedEntityEditorTabItem
        {
            get => m_SelectedEntityEditorTabItem;
            set
            {
                if (Equals(this.m_SelectedEntityEditorTabItem, value))
                {
                    return;
                }
                this.OnPropertyChanging(nameof(this.SelectedEntityEditorTabItem));
                this.m_SelectedEntityEditorTabItem = value;
                this.OnPropertyChanged(nameof(this.SelectedEntityEditorTabItem));
            }
        }

        /// <summary>
        /// Replaced only through the constructor's cleanup action. The monitored properties and the
        /// event subscription are bound to the instance set there.
        /// </summary>
        public ChangeMonitor ChangeMonitor
        {
            get => this.m_ChangeMonitor;
            set
            {
                if (Equals(this.m_ChangeMonitor, value))
                {
                    return;
                }

                this.OnPropertyChanging(nameof(this.ChangeMonitor));
                this.m_ChangeMonitor = value;
                this.OnPropertyChanged(nameof(this.ChangeMonitor));
            }
        }

        /// <summary>
        /// The value child editors receive in Refresh; it is the same object as
        /// EnumerationEntityDefinition.
        /// </summary>
        public IEntityDefinition ModelDefinition => this.EnumerationEntityDefinition;

        /// <summary>
        /// Notifies changing before checking equality, and changed only when the reference actually
        /// changes.
        /// </summary>
        public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
        {
            get => this.m_ModelDefinitionsWithPendingChanges;
            set
            {
                this.OnPropertyChanging(nameof(this.ModelDefinitionsWithPendingChanges));
                if (Equals(this.ModelDefinitionsWithPendingChanges, value))
                {
                    return;
                }

                this.m_ModelDefinitionsWithPendingChanges = value;
                this.OnPropertyChanged(nameof(this.ModelDefinitionsWithPendingChanges));
            }
        }
        /// <summary>
        /// Raised when the model is about to be saved.
        /// </summary>
        public event EventHandler OnPreSaveEventHandler;

        #endregion PublicProperties

        #region DelegateCommands

        private DelegateCommand<IEntityDefinition> m_NavigateToMergedFromEnumerationCommand;
        /// <summary>
        /// Assigned in ConfigureCommands; the notifications let bindings pick up the replacement.
        /// </summary>
        public DelegateCommand<IEntityDefinition> NavigateToMergedFromEnumerationCommand
        {
            get => m_NavigateToMergedFromEnumerationCommand;
            set
            {
                this.OnPropertyChanging(nameof(NavigateToMergedFromEnumerationCommand));
                if (Equals(this.NavigateToMergedFromEnumerationCommand, value))
                {
                    return;
                }

                this.m_NavigateToMergedFromEnumerationCommand = value;
                this.OnPropertyChanged(nameof(NavigateToMergedFromEnumerationCommand));
            }
        }

        #endregion DelegateCommands

        #region EditorViewModelBase Properties

        /// <summary>
        /// Both forward to the working copy; the editor's title is the enumeration's current Name.
        /// </summary>
        public override IEditableComponent EditableComponent => this.EnumerationEntityDefinition;

        public override string Title => this.EnumerationEntityDefinition.Name;

        #endregion EditorViewModelBase Properties

        #region IModelEditorComponentSource

        /// <summary>
        /// Explicit implementations that forward to the base members, so child editors can set
        /// IsSaving and check out through the source interface.
        /// </summary>
        bool IModelEditorComponentSource<IEntityDefinition>.IsSaving
        {
            get => base.IsSaving;
            set => base.IsSaving = value;
        }

        void IModelEditorComponentSource<IEntityDefinition>.CheckOut()
        {
            base.CheckOut();
        }

        #endregion IModelEditorComponentSource
    }
}
