/*
 * Edits a single query service definition inside a tabbed editor, always working on a clone of the
 * definition held by QueryServiceDefinitionService, or on a new unsaved definition when none
 * exists under the navigated id. A ChangeMonitor watches Name and Description and reports through
 * HandleChangeDetectedEvent. Selecting a tab navigates a component view model into that tab's
 * region and hands it the current definition. Whenever the definition is replaced or merged, the
 * category tag and the active tab's component are refreshed. Saving validates first, then
 * delegates to RefactorableModelSaveHelper, whose SaveComponent callback reloads a fresh clone
 * from the service.
 */
using System;
using Unity;
using System.Linq;
using System.Windows;
using Prism.Regions;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.DataManagement.Common;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.QueryService;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.QueryServiceEditor.TagListEditor;
using Renravel.UI.View.QueryServiceEditor.QueryEditor;

namespace Renravel.UI.View.QueryServiceEditor
{
	public class QueryServiceEditorViewModel : EditorViewModelBase, IQueryServiceEditorViewModel, ILibraryProviderViewModel, IQueryServiceEditorComponentSource
	{
		#region "Fields"

		/// <summary>
		/// LastUpdateTimestamp of the service when this editor last loaded or navigated;
		/// InitializeModel compares it against the service's current value to detect a stale
		/// definition.
		/// </summary>
		private long updateTimestamp;
		/// <summary>
		/// Definition as returned by the service; ModelDefinition is set to a Clone of it, never to
		/// this object itself.
		/// </summary>
		private IQueryServiceDefinition queryServiceDefinitionCopy;
		private IQueryServiceDefinition modelDefinition;
		private ChangeMonitor changeMonitor;
		private Dictionary<Identifier, IEntityDefinition> modelDefinitionsWithPendingChanges;
		private IEntityDataItem selectedProperty;
		private bool showExpandedTab;
		private ILibraryDefinition libraryDefinition;
		/// <summary>
		/// Name of the definition's first Category tag, or null when it has none; recomputed by
		/// UpdateCategoryTag.
		/// </summary>
		private string categoryTag;
		private ModelEditorTabItem selectedEditorTabItem;

		#endregion

		#region "Constructors"

		public QueryServiceEditorViewModel(IQueryServiceEditorView view) : base(view)
		{
			// Each call pairs a setup action with its teardown, so the monitor is created here
			// before the property registration and event subscription below use it.
			AutoCleanupAction(() => ChangeMonitor = new ChangeMonitor(this), () => ChangeMonitor.StopMonitoring());
			// Only Name and Description are registered, so edits to tags, properties or the query
			// are not reported by this monitor.
			ChangeMonitor.MonitorProperties(this, model => model.Name, model => model.Description);
			AutoCleanupAction(() => ChangeMonitor.ChangeDetected += HandleChangeDetectedEvent, () => ChangeMonitor.ChangeDetected -= HandleChangeDetectedEvent);
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// Title, EditableComponent, Name and Description all read ModelDefinition, so they require
		/// a definition to have been set by InitializeModel.
		/// </summary>
		public override string Title => ModelDefinition.Name;

		public override IEditableComponent EditableComponent => ModelDefinition;

		public ChangeMonitor ChangeMonitor
		{
			get { return changeMonitor; }

			set
			{
				if (Equals(changeMonitor, value))
				{
					return;
				}

				OnPropertyChanging();
				changeMonitor = value;
				OnPropertyChanged();
			}
		}

		public event EventHandler OnPreSaveEventHandler;

		public IQueryServiceDefinition ModelDefinition
		{
			get { return modelDefinition; }

			private set
			{
				OnPropertyChanging(nameof(Title));
				OnPropertyChanging(nameof(EditableComponent));
				OnPropertyChanging(nameof(Name));
				OnPropertyChanging(nameof(Description));
				OnPropertyChanging(nameof(ModelDefinition));
				if (Equals(modelDefinition, value))
				{
					return;
				}

				// Sets the field, then refreshes the category tag and active tab before the
				// dependent properties are re-announced.
				InitializeModelDefinition(value);
				OnPropertyChanged(nameof(Title));
				OnPropertyChanged(nameof(EditableComponent));
				OnPropertyChanged(nameof(Name));
				OnPropertyChanged(nameof(Description));
				OnPropertyChanged(nameof(ModelDefinition));
			}
		}

		public Dictionary<Identifier, IEntityDefinition> ModelDefinitionsWithPendingChanges
		{
			get { return modelDefinitionsWithPendingChanges; }

			set
			{
				OnPropertyChanging();
				if (Equals(ModelDefinitionsWithPendingChanges, value))
				{
					return;
				}

				modelDefinitionsWithPendingChanges = value;
				OnPropertyChanged();
			}
		}

		public IEntityDataItem SelectedProperty
		{
			get { return selectedProperty; }

			set
			{
				if (Equals(selectedProperty, value))
				{
					return;
				}

				OnPropertyChanging();
				selectedProperty = value;
				OnPropertyChanged();
			}
		}

		public bool ShowExpandedTab
		{
			get { return showExpandedTab; }

			set
			{
				if (showExpandedTab == value)
				{
					return;
				}

				OnPropertyChanging();
				showExpandedTab = value;
				OnPropertyChanged();
			}
		}

		public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

		public ILibraryDefinition LibraryDefinition
		{
			get { return libraryDefinition; }

			private set
			{
				if (Equals(libraryDefinition, value))
				{
					return;
				}

				OnPropertyChanging();
				libraryDefinition = value;
				OnPropertyChanged();
			}
		}

		public string Name
		{
			get { return ModelDefinition.Name; }

			set
			{
				OnPropertyChanging();
				// Ordinal comparison, so a change of case alone, such as "orders" to "Orders",
				// counts as an edit.
				if (string.Equals(Name, value, StringComparison.Ordinal))
				{
					return;
				}

				ModelDefinition.Name = value;
				// Save availability depends on Name being non-blank, so the command must be
				// re-queried after every rename.
				SaveCommand.RaiseCanExecuteChanged();
				OnPropertyChanged();
			}
		}

		public string CategoryTag
		{
			get { return categoryTag; }

			set
			{
				if (string.Equals(categoryTag, value, StringComparison.Ordinal))
				{
					return;
				}

				OnPropertyChanging();
				categoryTag = value;
				OnPropertyChanged();
			}
		}

		public string Description
		{
			get { return ModelDefinition.Description; }

			set
			{
				OnPropertyChanging();
				if (string.Equals(Description, value, StringComparison.Ordinal))
				{
					return;
				}

				ModelDefinition.Description = value;
				OnPropertyChanged();
			}
		}

		public ModelEditorTabItem SelectedEditorTabItem
		{
			get { return selectedEditorTabItem; }

			set
			{
				if (Equals(selectedEditorTabItem, value))
				{
					return;
				}

				OnPropertyChanging();
				selectedEditorTabItem = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region "Methods"

		/// <summary>
		/// Whatever ignoreDirty is, true requires the editor to be dirty, unlocked, on the latest
		/// version and named with at least one non-whitespace character; a Name of "   " gives
		/// false.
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

		public void PerformPostSaveProcessing()
		{
			base.PerformPostSaveProcessing();
		}

		public void RefreshModel()
		{
			// Assumes the definition still exists in the service, since RefreshInternalDefinition
			// clones the fetched copy without a null check.
			queryServiceDefinitionCopy = QueryServiceDefinitionService.Current.FindById(ModelDefinition.Id);
			RefreshInternalDefinition();
			UpdateLocalVariables();
		}

		public void Save()
		{
			// The checks run in order (duplicate query service name, same name as the library,
			// clash with another model kind, invalid property types); the first failure shows an
			// OK dialog and ends the save.
			if (SaveAsDuplicateNameExists())
			{
				ConfirmationDialogService.Current.Show(ConfirmationType.Ok, $"A Query Service named {ModelDefinition.Name} already exists.", "Enter a unique name and try again.");
				return;
			}

			if (ModelDefinition.Name == LibraryDefinition.Name)
			{
				ConfirmationDialogService.Current.Show(ConfirmationType.Ok, $"A Query Service cannot be named the same as the Project ({ModelDefinition.Name}).", "Enter a different name and try again.");
				return;
			}

			if (EntityDefinitionService.Current.IsDuplicateName(ModelDefinition.Name, LibraryDefinition, OperatingContext))
			{
				ConfirmationDialogService.Current.Show(ConfirmationType.Ok, $"A Query Service cannot be named {ModelDefinition.Name} since one of the following is named the same: Entity, Enumeration, Web Service, Data Contract, External Reference, View, Element Pack.", "Enter a unique name and try again.");
				return;
			}

			if (AnyPropertyWithUnknownDataType())
			{
				ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Review properties.", "Review and update the types as some are not valid.");
				return;
			}

			// IsSaving stays true while the helper runs; OnPreSaveEventHandler fires here and
			// again inside SaveComponent, so subscribers can be called twice per save.
			using (WaitCursor.StartWait())
			{
				IsSaving = true;
				OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);
				// SaveComponent is handed to the helper as the callback that receives the save-as
				// identifier.
				new RefactorableModelSaveHelper(OperatingContext).Save(ModelDefinition, SaveComponent);
				IsSaving = false;
			}
		}

		public void HandleQueryServiceEditorTabControlOnSelectionChanged(ModelEditorTabItem selectedQueryServiceEditorTabItem)
		{
			// Set before navigating so that RefreshView and GetRegionName resolve the region of
			// the tab now shown.
			SelectedEditorTabItem = selectedQueryServiceEditorTabItem;
			using (WaitCursor.StartWait())
			{
				// Each case navigates the matching component into its region and gives it this
				// editor as source plus the current definition; other tab types only change the
				// selection.
				switch (selectedQueryServiceEditorTabItem.TabItemType)
				{
					case ModelEditorTabItemType.PropertyList:
						NavigationService.Current.NavigateTo<IQueryServicePropertyListEditorViewModel>(RegionManager, RegionNames.ModelEditorPropertyListTabRegion, vm =>
						{
							vm.SourceEditor = this;
							vm.DisplayAsTab = true;
							vm.Refresh(ModelDefinition);
						});
						break;

					case ModelEditorTabItemType.TagList:
						NavigationService.Current.NavigateTo<IQueryServiceTagListEditorViewModel>(RegionManager, RegionNames.ModelEditorTagListTabRegion, vm =>
						{
							vm.SourceEditor = this;
							vm.Refresh(ModelDefinition);
						});
						break;

					case ModelEditorTabItemType.Query:
						NavigationService.Current.NavigateTo<IQueryServiceQueryEditorViewModel>(RegionManager, RegionNames.QueryServiceEditorQueryTabRegion, vm =>
						{
							vm.SourceEditor = this;
							vm.Refresh(ModelDefinition);
						});
						break;
				}	
			}
		}

		/// <summary>
		/// On the first navigation the definition is built; on later ones it is reloaded only when
		/// the service has changed since updateTimestamp and the editor holds no unsaved or
		/// never-saved work. Example: updateTimestamp 5, service at 7, not dirty and saved before,
		/// so TryRefresh runs.
		/// </summary>
		public override void InitializeModel(NavigationContext navigationContext)
		{
			var navParams = new QueryServiceEditorNavigationParameters(navigationContext.Parameters);

			LibraryDefinition = LibraryDefinitionService.Current.FindById(navParams.LibraryId);

			if (modelDefinition == null)
			{
				Initialize(navParams);
			}
			else
			{
				// Check if underlying model definition is now stale
				if (updateTimestamp < QueryServiceDefinitionService.Current.LastUpdateTimestamp &&
					!IsDirty && !HasNeverBeenSaved)
				{
					// Change detection is paused while the definition is swapped, then resumed.
					ChangeMonitor.Pause();
					TryRefresh();
					ChangeMonitor.Resume();
				}
			}

			// Taken on every navigation, even when a dirty editor skipped the refresh, so a later
			// clean navigation will not reload for that earlier update.
			UpdateLocalVariables();
		}

		protected override void ExecuteSaveCommand()
		{
			Save();
		}

		protected override bool CanExecuteSaveCommand()
		{
			return CanExecuteSaveCommand(false);
		}

		/// <summary>
		/// Returning false leaves handling of a vanished definition to the base class.
		/// </summary>
		protected override bool TryRefresh()
		{
			// Lookup the entity definition, and create a copy of that definition since the descendants have altered the actual object, causing potential issues.
			queryServiceDefinitionCopy = QueryServiceDefinitionService.Current.FindById(ModelDefinition.Id);
			if (queryServiceDefinitionCopy == null)
			{
				// If the definition could not be found, then most likely it was deleted.  There is nothing else that can be done, so simply return false to allow base functionality to handle the situation.
				return false;
			}

			RefreshInternalDefinition();
			return true;
		}

		/// <summary>
		/// Merges into the existing definition instead of replacing it, so ModelDefinition itself
		/// raises no change notifications; only the category tag and active tab are refreshed.
		/// </summary>
		protected override void UpdateModel(IModelDefinition updateFromSource)
		{
			// Update the internal definition:
			ModelDefinition.UpdateFrom(updateFromSource, OperatingContext);

			UpdateInternalDefinition();
		}

		#endregion

		#region "Private Helpers"

		private void InitializeModelDefinition(IQueryServiceDefinition o)
		{
			modelDefinition = o;

			UpdateInternalDefinition();
		}

		private bool AnyPropertyWithUnknownDataType()
		{
			// Only simple properties are checked; a null DataType or an InvalidTypeDefinition both
			// count as unknown.
			return ModelDefinition.Properties.SimpleProperties.Any(property => property.DataType == null || property.DataType.IsInstanceOf<InvalidTypeDefinition>());
		}

		private bool SaveAsDuplicateNameExists()
		{
			return QueryServiceDefinitionService.Current.IsDuplicateName(ModelDefinition, OperatingContext);
		}

		/// <summary>
		/// After the base save, the definition is reloaded from the service with change detection
		/// paused, giving a fresh clone and a new updateTimestamp.
		/// </summary>
		private void SaveComponent(Identifier saveAsId)
		{
			OnPreSaveEventHandler?.Invoke(this, EventArgs.Empty);
			base.SaveComponent(saveAsId);
			ChangeMonitor.Pause();
			RefreshModel();
			ChangeMonitor.Resume();
		}

		private void RefreshInternalDefinition()
		{
			InitializeModelDefinition((IQueryServiceDefinition)queryServiceDefinitionCopy.Clone());
		}

		private void UpdateInternalDefinition()
		{
			UpdateCategoryTag();
			RefreshView();
		}

		/// <summary>
		/// Does nothing until a tab has been selected; otherwise refreshes the first active view in
		/// that tab's region that is a query service component, if any.
		/// </summary>
		private void RefreshView()
		{
			if (SelectedEditorTabItem == null)
			{
				return;
			}

			var regionName = GetRegionName();
			var componentVm = RegionManager.Regions[regionName].ActiveViews
				.OfType<IQueryServiceEditorComponentViewModel>()
				.FirstOrDefault();
			componentVm?.Refresh(ModelDefinition);
		}

		private string GetRegionName()
		{
			switch (SelectedEditorTabItem.TabItemType)
			{
				case ModelEditorTabItemType.PropertyList:
					return RegionNames.ModelEditorPropertyListTabRegion;
				case ModelEditorTabItemType.TagList:
					return RegionNames.ModelEditorTagListTabRegion;
				case ModelEditorTabItemType.Query:
					return RegionNames.QueryServiceEditorQueryTabRegion;
			}

			return null;
		}

		private void UpdateCategoryTag()
		{
			// Null when no tag has TagType.Category.
			CategoryTag = ModelDefinition.Tags.FirstOrDefault(tag => tag.TagType == TagType.Category).IfNotNull(tag => tag.TagName, null);
		}

		/// <summary>
		/// An existing definition is cloned; otherwise a new definition is built in the navigated
		/// library with the navigated category as its Category tag.
		/// </summary>
		private void Initialize(QueryServiceEditorNavigationParameters navParams)
		{
			var id = navParams.QueryServiceId;

			queryServiceDefinitionCopy = QueryServiceDefinitionService.Current.FindById(id);
			if (queryServiceDefinitionCopy != null)
			{
				InitializeModelDefinition((IQueryServiceDefinition) queryServiceDefinitionCopy.Clone());
				return;
			}

			var libraryDefinition = LibraryDefinitionService.Current.FindById(navParams.LibraryId);
			var ns = new NamespaceInfo(null, new LazyLibraryDefinition(libraryDefinition.LibraryDco), ModelType.QueryService);

			var queryServiceEntityDefinition = new QueryServiceEntityDefinition(null, navParams.QueryServiceId, libraryDefinition.LibraryDco, ns);
			var queryServiceDefinition = new QueryServiceDefinition(null, id, queryServiceEntityDefinition, libraryDefinition.LibraryDco, ns);
			queryServiceDefinition.Tags.Add(new Tag(navParams.CategoryName, TagType.Category));
			InitializeModelDefinition(queryServiceDefinition);
			// Marked dirty and never saved so the save command is available and InitializeModel's
			// staleness refresh is skipped.
			IsDirty = true;
			HasNeverBeenSaved = true;
		}

		private void UpdateLocalVariables()
		{
			updateTimestamp = QueryServiceDefinitionService.Current.LastUpdateTimestamp;
		}

		#region Explicit Interface Implementations
		
		/// <summary>
		/// Explicit interface members forward to the base class's IsSaving and CheckOut.
		/// </summary>
		bool IModelEditorComponentSource<IQueryServiceDefinition>.IsSaving
		{
			get { return IsSaving; }
			set { IsSaving = value; }
		}

		void IModelEditorComponentSource<IQueryServiceDefinition>.CheckOut()
		{
			base.CheckOut();
		}

		#endregion Explicit Interface Implementations

		#endregion
	}
}
