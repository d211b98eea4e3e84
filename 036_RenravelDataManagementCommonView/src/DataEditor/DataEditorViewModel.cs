/*
 * A data-entry grid for one entity definition. It either edits that entity's own rows or, when
 * opened from a row of another editor, shows rows of a related entity and writes the chosen row
 * identifiers back into that parent row. InitializeModel and Refresh run SynchronizeData, which
 * settles read-only state, queries version-control status, builds the column list and wraps each
 * DataEntry in a DataEntryViewItem. Value edits and selection changes come back through
 * PropertyChanged handlers. Entities changed outside the edited model are kept in the source
 * editor's ModelDefinitionsWithPendingChanges dictionary, which is handed to every nested editor
 * this one opens and is stripped of placeholder and empty rows before a save.
 */
namespace Renravel.DataManagement.Common.View.DataEditor
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;

	using Renravel.Common.Identifiers;
	using Renravel.Dal.Interface;
	using Renravel.Infrastructure;
	using Renravel.Infrastructure.Composition;
	using Renravel.Infrastructure.Navigation;
	using Renravel.Infrastructure.UserInterface;
	using MiriRa.Common;
	using MiriRa.Data;
	using MiriRa.Entity;
	using MiriRa.Enumeration;
	using MiriRa.Project;
	using MiriRa.TypeDefinition;
	using Renravel.UI.Common.UserControls;
	using Renravel.UI.Common.UserControls.EntityEditorComponent;

	using Prism.Commands;
	using Prism.Regions;

	/// <summary>
	/// Instances nest. NavigateToRelatedEntityTable opens another instance in the same region and
	/// gives it this editor's SourceEditor, a parent row, a property id and a relationship type. A
	/// chain of editors therefore shares one source editor and one pending-changes dictionary.
	/// </summary>
	public class DataEditorViewModel : EntityEditorComponentViewModel, IDataEditorViewModel
	{
		/// <summary>
		/// Held only around the status refresh and check-out inside CheckOut, so that sequence runs
		/// for one caller at a time on a given instance.
		/// </summary>
		private readonly object SynchLock = new object();
		private string breadcrumbPrefix;
		/// <summary>
		/// Guards SynchronizeData so binding happens once. InitializeModel and Refresh clear it to
		/// force a rebind.
		/// </summary>
		private bool isDataInitialized;
		/// <summary>
		/// The last status that did not carry LaterVersionExists. IsLocked reads this field, not
		/// the property, to tell whether the user had the entity checked out before a newer version
		/// showed up.
		/// </summary>
		private VersionControlStatus versionControlStatus;
		private VersionControlStatusInfo versionControlStatusInfo;
		private bool isList;
		/// <summary>
		/// None for a top-level editor. Child and ChildList bind only rows the parent value points
		/// at. Entity and EntityList list rows from the whole entity graph, and those editors never
		/// check out.
		/// </summary>
		private DataValueColumnType relationshipType;
		/// <summary>
		/// Row in the calling editor whose value for parentPropertyId holds the identifiers
		/// selected here. It is null for a top-level editor, which changes how CheckOut,
		/// EnsureNewRowExists and SynchronizeData behave.
		/// </summary>
		private DataEntry parentDataEntry;
		private Identifier parentPropertyId;
		private bool isReadOnly;
		private DelegateCommand navigateBackwardCommand;
		private ObservableCollection<EntityDefinitionProperty> properties;
		private ObservableCollection<DataEntryViewItem> dataEntryViewItems;
		private DataEntryViewItem selectedDataEntryViewItem;

		public DataEditorViewModel(IDataEditorView view)
			: base(view)
		{
		}

		public bool IsList
		{
			get { return this.isList; }

			set { this.isList = value; }
		}

		public DataValueColumnType RelationshipType
		{
			get { return this.relationshipType; }

			set { this.relationshipType = value; }
		}

		public DataEntry ParentDataEntry
		{
			get { return this.parentDataEntry; }

			set { this.parentDataEntry = value; }
		}

		public Identifier ParentPropertyId
		{
			get { return this.parentPropertyId; }

			set { this.parentPropertyId = value; }
		}

		public string BreadcrumbPrefix
		{
			get { return this.breadcrumbPrefix; }

			set
			{
				this.breadcrumbPrefix = value;
				// ShowBreadcrumb derives from this value, so the change is raised for it. No
				// notification is raised for BreadcrumbPrefix itself.
				this.OnPropertyChanged(nameof(this.ShowBreadcrumb));
			}
		}

		/// <summary>
		/// Comes from a static table on DataEditorDataGridDynamicColumns, so every instance sees
		/// the same dictionary.
		/// </summary>
		public Dictionary<Identifier, string> CurrencyOptions => DataEditorDataGridDynamicColumns.CurrencyOptions;

		public bool IsReadOnly
		{
			get { return this.isReadOnly; }

			set { this.isReadOnly = value; }
		}

		public DelegateCommand NavigateBackwardCommand
		{
			get { return this.navigateBackwardCommand; }

			set { this.navigateBackwardCommand = value; }
		}

		public string EntityName => this.ModelDefinition.Name;

		public ObservableCollection<EntityDefinitionProperty> Properties
		{
			get { return this.properties; }

			set { this.properties = value; }
		}

		public bool ShowBreadcrumb => !string.IsNullOrEmpty(this.BreadcrumbPrefix);

		public ObservableCollection<DataEntryViewItem> DataEntryViewItems
		{
			get { return this.dataEntryViewItems; }

			set { this.dataEntryViewItems = value; }
		}

		public VersionControlStatusInfo VersionControlStatusInfo
		{
			get
			{
				// Lazily creates a Current status, so callers such as CheckOut can read
				// VersionControlStatus before the first UpdateVersionControlStatus has run.
				return this.versionControlStatusInfo ?? (this.versionControlStatusInfo = new VersionControlStatusInfo(VersionControlStatus.Current));
			}

			// Both derived properties read this value, so their change notifications are raised
			// here.
			set
			{
				this.versionControlStatusInfo = value;
				this.OnPropertyChanged(nameof(this.IsCheckedOutToCurrentUser));
				this.OnPropertyChanged(nameof(this.IsLocked));
			}
		}

		public bool IsCheckedOutToCurrentUser
		{
			get
			{
				// The null test matters only if the setter was given null, because the getter
				// otherwise supplies a default.
				return this.VersionControlStatusInfo != null && this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser);
			}
		}

		public bool IsLocked
		{
			get
			{
				if (this.ModelDefinition == null)
				{
					return false;
				}

				// Locked when the library is read-only, when the status is Unavailable, or when a
				// later version exists and the remembered earlier status lacked
				// CheckedOutToCurrentUser. For example, a status that was CheckedOutToCurrentUser
				// and later reads LaterVersionExists stays unlocked, because the field still holds
				// the earlier status.
				return this.ModelDefinition.LibraryDefinition.IsReadOnly
				       || this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Unavailable)
				       || (this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.LaterVersionExists)
				           && !this.versionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser));
			}
		}

		public DataEntryViewItem SelectedDataEntryViewItem
		{
			get { return this.selectedDataEntryViewItem; }

			set { this.selectedDataEntryViewItem = value; }
		}

		/// <summary>
		/// Strips the blank placeholder row from the model when leaving, so it is not kept as data.
		/// </summary>
		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
			this.CleanupEntity(this.ModelDefinition);
		}

		/// <summary>
		/// Null items or items without an entry are ignored. For top-level and entity-reference
		/// editors, any entity whose property values still point at the row blocks the deletion.
		/// The blocking entities are listed in an OK dialog and nothing is removed.
		/// </summary>
		public void DeleteDataEntry(DataEntryViewItem dataEntryViewItem)
		{
			if (dataEntryViewItem != null && dataEntryViewItem.DataEntry != null)
			{
				var dataEntryToDelete = dataEntryViewItem.DataEntry;

				var dependentEntities = new List<INamespaceProvider>();
				// Child rows are not searched for inbound references, so their deletion goes
				// straight to PerformDelete.
				if (this.RelationshipType != DataValueColumnType.Child && this.RelationshipType != DataValueColumnType.ChildList)
				{
					dependentEntities = this.FindDependentEntities(dataEntryToDelete);
				}

				if (dependentEntities.IsNotEmpty())
				{
					ConfirmationDialogService.Current.Show(
						ConfirmationType.Ok, 
						"This data entry cannot be deleted. The listed entities depend on it. Remove the references from the listed entities before deleting this data entry.", 
						dependentEntities,
						null);
					return;
				}

				this.PerformDelete(dataEntryViewItem, dataEntryToDelete);
			}
		}

		/// <summary>
		/// Opens a nested editor for the entity type behind the parent property. A copy waiting in
		/// ModelDefinitionsWithPendingChanges is preferred over a fresh clone from the service, so
		/// unsaved edits made in earlier nested editors stay visible.
		/// </summary>
		public void NavigateToRelatedEntityTable(DataEntry parentDataEntry, Identifier parentPropertyId)
		{
			// The row being drilled into stops being a placeholder, so CleanupEntity will no
			// longer strip it from its model.
			if (parentDataEntry.IsPlaceHolder)
			{
				parentDataEntry.IsPlaceHolder = false;
			}

			var parentProperty = parentDataEntry.Owner.Properties.FirstOrDefault(property => property.Id == parentPropertyId);

			MiriRa.Entity.IEntityDefinition clone;

			// A compound identifier is treated as a list type. Its definition comes from
			// TypeDefinitionService, and the inner type's entity definition is cloned.
			if (parentProperty.PropertyTypeId is CompoundIdentifier)
			{
				var listTypeDefinition = (ListTypeDefinition)TypeDefinitionService.Current.FindById((CompoundIdentifier)parentProperty.PropertyTypeId);
				clone = (MiriRa.Entity.IEntityDefinition)listTypeDefinition.InnerTypeDefinition.ModelDefinition.Clone();
				if (this.SourceEditor.ModelDefinitionsWithPendingChanges.ContainsKey(clone.Id))
				{
					clone = this.SourceEditor.ModelDefinitionsWithPendingChanges[clone.Id];
				}
			}
			else if (this.SourceEditor.ModelDefinitionsWithPendingChanges.ContainsKey(parentProperty.PropertyTypeId))
			{
				clone = this.SourceEditor.ModelDefinitionsWithPendingChanges[parentProperty.PropertyTypeId];
			}
			else
			{
				clone = (MiriRa.Entity.IEntityDefinition)EntityDefinitionService.Current.FindById(parentProperty.PropertyTypeId).Clone();
			}

			var relationshipType = EntityDefinitionService.Current.GetDataValueColumnType(parentProperty);
			// The prefix accumulates one level per hop. An editor for Order with an empty prefix
			// passes "Order > ", and a further hop from Line would pass "Order > Line > ".
			var breadcrumbPrefix = this.BreadcrumbPrefix + this.EntityName + " > ";

			// The callback sets the parent row, property id, list flag, relationship type and
			// read-only flag before Refresh(clone) runs. The new editor's binding therefore works
			// with them already in place.
			NavigationService.Current.NavigateTo<DataEditorNavigationParameters, IDataEditorViewModel>(
				this.RegionManager, 
				RegionNames.EntityEditorDataTabRegion, 
				new DataEditorNavigationParameters(clone.Id), 
				viewModel =>
					{
						viewModel.SourceEditor = this.SourceEditor;
						viewModel.ParentDataEntry = parentDataEntry;
						viewModel.ParentPropertyId = parentProperty.Id;
						viewModel.IsList = this.DetermineIsList(parentProperty);
						viewModel.RelationshipType = relationshipType;
						viewModel.IsReadOnly = this.IsReadOnly;
						viewModel.BreadcrumbPrefix = breadcrumbPrefix;
						viewModel.Refresh(clone);
					});
		}

		/// <summary>
		/// Called when a grid cell starts editing, unless the source editor is saving. If this
		/// entity can be changed and the source editor has no unsaved edits yet, the source editor
		/// is checked out as well.
		/// </summary>
		public void HandleBeginningEdit()
		{
			if (!this.SourceEditor.IsSaving)
			{
				using (WaitCursor.StartWait())
				{
					if (this.CheckOut())
					{
						if (!this.SourceEditor.IsDirty)
						{
							this.SourceEditor.CheckOut();
						}
					}
				}
			}
		}

		/// <summary>
		/// Status queries from all entity-definition editors go through the static
		/// _versionControlStatusSync handle. It is set again in finally, so the handle is released
		/// even if the query throws.
		/// </summary>
		public override void UpdateVersionControlStatus()
		{
			ModelEditorComponentViewModel<MiriRa.Entity.IEntityDefinition>._versionControlStatusSync.WaitOne();
			try
			{
				// Remembers the outgoing status unless it already has LaterVersionExists. For
				// example, CheckedOutToCurrentUser is stored; a later update that replaces
				// LaterVersionExists leaves the field holding CheckedOutToCurrentUser.
				if (!this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.LaterVersionExists))
				{
					this.versionControlStatus = this.VersionControlStatusInfo.VersionControlStatus;
				}

				this.VersionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, this.ModelDefinition);
			}
			finally
			{
				ModelEditorComponentViewModel<MiriRa.Entity.IEntityDefinition>._versionControlStatusSync.Set();
			}

			// Notifications are raised only after the handle has been released.
			this.OnPropertyChanged(nameof(this.IsLocked));
			this.OnPropertyChanged(nameof(this.IsCheckedOutToCurrentUser));
		}

		/// <summary>
		/// Returns whether this entity may be changed, checking it out when possible. Entity and
		/// EntityList editors always return false. A nested editor that may change its entity
		/// registers the model in the pending-changes dictionary, so the source editor holds it
		/// next to its own model.
		/// </summary>
		public bool CheckOut()
		{
			if (this.RelationshipType == DataValueColumnType.EntityList || this.RelationshipType == DataValueColumnType.Entity)
			{
				return false;
			}

			// The status is refreshed under the lock before deciding. Check-out happens only if
			// the entity is still not changeable but Available.
			if (!this.VersionControlStatusInfo.VersionControlStatus.IsChangeAllowed())
			{
				lock (this.SynchLock)
				{
					this.UpdateVersionControlStatus();

					if (!this.VersionControlStatusInfo.VersionControlStatus.IsChangeAllowed()
					    && this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Available))
					{
						// Checks out only when the local copy is the latest version. Otherwise the
						// user is told to sync, and the editor becomes read-only.
						if (ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current, this.ModelDefinition))
						{
							LibraryDefinitionService.Current.CheckOut(this.ModelDefinition, ProjectDefinition.Current);
							this.UpdateVersionControlStatus();
						}
						else
						{
							this.NotifyOutOfDateEntity();
						}
					}
				}
			}

			if (this.VersionControlStatusInfo.VersionControlStatus.IsChangeAllowed() && this.ParentDataEntry != null)
			{
				this.SourceEditor.ModelDefinitionsWithPendingChanges[this.ModelDefinition.Id] = this.ModelDefinition;
			}

			return this.VersionControlStatusInfo.VersionControlStatus.IsChangeAllowed();
		}

		/// <summary>
		/// Clears the initialized flag, so each navigation into this view rebinds from the current
		/// model. ShowBreadcrumb is re-raised for a reused view.
		/// </summary>
		public override void InitializeModel(NavigationContext navigationContext)
		{
			this.OnPropertyChanged(nameof(this.ShowBreadcrumb));
			this.isDataInitialized = false;
			this.SynchronizeData();
		}

		/// <summary>
		/// Ignored when a different entity is already loaded. Otherwise the model is swapped in and
		/// rebound. Every other data editor in the region whose parent row belongs to this entity
		/// is then re-pointed at the matching row of the new model object and refreshed with a
		/// pending or fresh copy of its own entity.
		/// </summary>
		public override void Refresh(MiriRa.Entity.IEntityDefinition modelDefinition, bool synchronizeData)
		{
			if (this.ModelDefinition == null || this.ModelDefinition.Id.Equals(modelDefinition.Id))
			{
				this.ModelDefinition = modelDefinition;
				this.isDataInitialized = false;
				this.LastUpdateTimestamp = DateTime.Now.Ticks;

				if (synchronizeData)
				{
					this.SynchronizeData();
				}

				if (this.Region != null)
				{
					var viewModels = this.Region.Views.OfType<IDataEditorViewModel>().Where(o => !o.ModelDefinition.Id.Equals(this.ModelDefinition.Id));
					foreach (var viewModel in viewModels)
					{
						if (viewModel.ParentDataEntry != null && viewModel.ParentDataEntry.Owner.Id.Equals(this.ModelDefinition.Id))
						{
							var existingDataEntry = this.ModelDefinition.DataEntries.FirstOrDefault(entry => entry.Id.Equals(viewModel.ParentDataEntry.Id));
							if (existingDataEntry != null)
							{
								viewModel.ParentDataEntry = existingDataEntry;
							}
							else
							{
								// The parent row is missing from the new model. An empty row with
								// the same id is recreated, with one value per data-entry
								// property, so the child editor's stored selection keeps
								// resolving.
								var properties = this.ModelDefinition.Properties.SimpleProperties.Union<EntityDefinitionProperty>(this.ModelDefinition.Properties.ChildEntityProperties).Where(property => property.SupportsDataEntry);
								var entry = new DataEntry(DataEntryType.Composition, viewModel.ParentDataEntry.Id, properties.Select(property => property.Id), this.ModelDefinition);
								this.ModelDefinition.DataEntries.Add(entry);
								// Placeholder rows are stripped before the recreated row is given
								// a view item through BindParentEvent.
								this.CleanupEntity(this.ModelDefinition);
								this.BindParentEvent(entry.Id);
								viewModel.ParentDataEntry = entry;
							}

							MiriRa.Entity.IEntityDefinition clone;
							if (this.SourceEditor.ModelDefinitionsWithPendingChanges.ContainsKey(viewModel.ModelDefinition.Id))
							{
								clone = this.SourceEditor.ModelDefinitionsWithPendingChanges[viewModel.ModelDefinition.Id];
							}
							else
							{
								clone = (MiriRa.Entity.IEntityDefinition)EntityDefinitionService.Current.FindById(viewModel.ModelDefinition.Id).Clone();
							}

							viewModel.Refresh(clone);
						}
					}
				}

				this.EnsureNewRowExists();
			}
		}

		/// <summary>
		/// Runs for every value change on a bound row and does nothing while saving. Typing into
		/// the blank row turns it into a real row, and EnsureNewRowExists then finds no placeholder
		/// and adds a fresh blank row below it.
		/// </summary>
		public void HandleDataValueUpdatedEvent(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			if (!this.SourceEditor.IsSaving)
			{
				if (this.SelectedDataEntryViewItem != null)
				{
					this.SelectedDataEntryViewItem.IsPlaceHolder = false;
					// In an EntityList editor each edit flips the selection. In every other editor
					// an edit selects the row. A change of IsSelected on a subscribed item reaches
					// DataEntryViewItemPropertyChanged, which updates the parent row.
					if (this.RelationshipType == DataValueColumnType.EntityList)
					{
						this.SelectedDataEntryViewItem.IsSelected = !this.SelectedDataEntryViewItem.IsSelected;
					}
					else
					{
						this.SelectedDataEntryViewItem.IsSelected = true;
					}
				}

				this.EnsureNewRowExists();
			}
		}

		/// <summary>
		/// Both change monitors are paused, so adding a blank row is not recorded as a user change.
		/// Read-only, Entity and EntityList editors never get one. A top-level editor and a
		/// ChildList editor keep exactly one placeholder. A Child editor gets a row only when it
		/// has none, because it holds a single child.
		/// </summary>
		public void EnsureNewRowExists()
		{
			this.ChangeMonitor.Pause();
			this.SourceEditor.ChangeMonitor.Pause();

			var create = false;

			if (!this.IsReadOnly)
			{
				if (this.RelationshipType == DataValueColumnType.None && this.ParentDataEntry == null)
				{
					// If there isn't already an empty row
					if (!this.DataEntryViewItems.Any(dataEntryViewItem => dataEntryViewItem.IsPlaceHolder))
					{
						create = true;
					}
				}

				if (this.RelationshipType == DataValueColumnType.ChildList)
				{
					// If there isn't already an empty column
					if (!this.DataEntryViewItems.Any(dataEntryViewItem => dataEntryViewItem.IsPlaceHolder))
					{
						create = true;
					}
				}

				if (this.RelationshipType == DataValueColumnType.Child)
				{
					if (this.DataEntryViewItems.IsNullOrEmpty())
					{
						create = true;
					}
				}
			}

			if (create)
			{
				this.CreateNewRow();
			}

			this.SourceEditor.ChangeMonitor.Resume();
			this.ChangeMonitor.Resume();
		}

		/// <summary>
		/// An existing view is reused only when its entity id equals the id in the navigation
		/// parameters.
		/// </summary>
		protected override bool IsNavigationTarget(NavigationContext navigationContext)
		{
			var parameters = new DataEditorNavigationParameters(navigationContext.Parameters);
			return this.ModelDefinition.Id == parameters.EntityId;
		}

		protected override void Initialize()
		{
			base.Initialize();
			this.Title = "Data";
			this.LastUpdateTimestamp = DateTime.Now.Ticks;
		}

		/// <summary>
		/// Runs once per initialization and in a fixed order. Read-only state comes first from the
		/// entity type, then from version-control status. Columns and rows are bound next, and the
		/// collections are put under change monitoring afterwards. Only a top-level editor
		/// subscribes to the pre-save event; its handler also cleans every pending entity from
		/// nested editors.
		/// </summary>
		protected override void SynchronizeData()
		{
			if (!this.isDataInitialized)
			{
				this.IsInitializing = true;

				this.Initialize();

				if (!this.IsReadOnly && this.RelationshipType == DataValueColumnType.None)
				{
					var entityType = EntityDefinitionService.Current.DetermineEntityType(this.ModelDefinition, this.OperatingContext);

					// Implicit or derived entities are shown read-only. This is decided only for
					// editable top-level editors.
					if (entityType.HasFlag(EntityType.Implicit) || entityType.HasFlag(EntityType.Derived))
					{
						this.IsReadOnly = true;
					}
				}

				this.UpdateVersionControlStatus();

				// Neither available for check-out nor already changeable, so edits would have
				// nowhere to go and the grid becomes read-only.
				if (!this.VersionControlStatusInfo.VersionControlStatus.IsAvailable() && !this.VersionControlStatusInfo.VersionControlStatus.IsChangeAllowed())
				{
					this.IsReadOnly = true;
				}

				this.BindProperties();
				this.BindDataEntries();

				// Monitoring the entry collection catches added and removed rows, and monitoring
				// each entry's values catches cell edits.
				this.ChangeMonitor.MonitorCollection<DataEntryCollection, DataEntry>(this.ModelDefinition.DataEntries);

				foreach (var dataEntry in this.ModelDefinition.DataEntries)
				{
					this.ChangeMonitor.MonitorCollection<DataValueKeyedCollection, DataValue>(dataEntry.DataValues);
				}

				if (this.SourceEditor.ModelDefinitionsWithPendingChanges == null)
				{
					this.SourceEditor.ModelDefinitionsWithPendingChanges = new Dictionary<Identifier, MiriRa.Entity.IEntityDefinition>();
				}

				if (this.ParentDataEntry == null)
				{
					this.SourceEditor.OnPreSaveEventHandler += this.HandlePreSaveEvent;
				}

				this.OnPropertyChanged(nameof(this.IsLocked));
				this.OnPropertyChanged(nameof(this.Properties));
				this.IsInitializing = false;

				this.isDataInitialized = true;
			}
		}

		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			// Back navigation is offered only while the data tab region allows backward
			// navigation.
			this.NavigateBackwardCommand = new DelegateCommand(this.NavigateBack, this.CanNavigateBack);
		}

		/// <summary>
		/// True when any entry of the entity holds the deleted row's id under the given property,
		/// as a single Identifier or inside a List&lt;object&gt;. Entries with a null value are
		/// skipped, and other value types never match. For example, a value [A, B] with B deleted
		/// returns true.
		/// </summary>
		private static bool HasReferenceTo(MiriRa.Entity.IEntityDefinition entity, EntityDefinitionProperty referencingProperty, DataEntry dataEntryToDelete)
		{
			foreach (var dataEntry in entity.DataEntries.Where(d => d.DataValues[referencingProperty.Id].Value != null))
			{
				var singleIdentifier = dataEntry.DataValues[referencingProperty.Id].Value as Identifier;

				if (singleIdentifier != null)
				{
					if (!singleIdentifier.Equals(dataEntryToDelete.Id))
					{
						continue;
					}

					return true;
				}

				var listIdentifier = dataEntry.DataValues[referencingProperty.Id].Value as List<object>;
				if (listIdentifier != null)
				{
					foreach (var item in listIdentifier)
					{
						var itemIdentifier = item as Identifier;
						if (itemIdentifier != null && itemIdentifier.Equals(dataEntryToDelete.Id))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// For each child-entity property of the row's owner, the row's value for that property is
		/// handed, with both lists, to DataEntryEntryDependencyEvaluationService. PerformDelete
		/// then treats the lists as the entities to check out and the entries to remove.
		/// </summary>
		private static void AddAllRelatedEntityDataEntries(DataEntry dataEntry, List<DataEntry> entries, List<MiriRa.Entity.IEntityDefinition> models)
		{
			foreach (var childEntityDefinitionProperty in dataEntry.Owner.Properties.ChildEntityProperties)
			{
				var dependentDataValue = dataEntry.DataValues
					.FirstOrDefault(dataValue => dataValue.PropertyId == childEntityDefinitionProperty.Id);
				DataEntryEntryDependencyEvaluationService.Current.GetDataEntryDependencies(dependentDataValue, childEntityDefinitionProperty, entries, models);
			}
		}

		/// <summary>
		/// Columns are grouped by data type in a fixed order: text, date, integer, decimal,
		/// currency, enumeration, single entity reference, entity reference list, single child,
		/// then child list. They are alphabetical within each group. A simple property matching no
		/// group gets no column, and properties not supporting data entry are dropped afterwards.
		/// </summary>
		private void BindProperties()
		{
			var newProperties = new ObservableCollection<EntityDefinitionProperty>();

			newProperties.AddRange(this.ModelDefinition.Properties.SimpleProperties.Where(property => property.DataType is TextTypeDefinition).OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.SimpleProperties.Where(property => property.DataType is DateTypeDefinition).OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.SimpleProperties.Where(property => property.DataType is IntegerTypeDefinition).OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.SimpleProperties.Where(property => property.DataType is DecimalTypeDefinition).OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.SimpleProperties.Where(property => property.DataType is CurrencyTypeDefinition).OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.SimpleProperties.Where(property => property.DataType.ModelDefinition is IEnumerationEntityDefinition).OrderBy(property => property.Name));
			newProperties.AddRange(
				this.ModelDefinition.Properties.SimpleProperties
					.Where(property => property.DataType.IsEntity() && !(property.DataType.ModelDefinition is IEnumerationEntityDefinition) && !property.DataType.IsList())
					.OrderBy(property => property.Name));
			newProperties.AddRange(
				this.ModelDefinition.Properties.SimpleProperties
					.Where(property => property.DataType.IsEntity() && !(property.DataType.ModelDefinition is IEnumerationEntityDefinition) && property.DataType.IsList())
					.OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.ChildEntityProperties.Where(property => !property.IsList).OrderBy(property => property.Name));
			newProperties.AddRange(this.ModelDefinition.Properties.ChildEntityProperties.Where(property => property.IsList).OrderBy(property => property.Name));

			newProperties.RemoveWhere(property => !property.SupportsDataEntry);

			this.Properties = newProperties;
			this.OnPropertyChanged(nameof(this.Properties));
		}

		/// <summary>
		/// Gathers the entities touched by the delete and proceeds only if all can be checked out.
		/// For each changeable entity, matching entries are removed from its pending copy, or from
		/// a fresh clone, which then becomes the pending copy. The row leaves this editor only if
		/// CheckOut succeeds for this entity.
		/// </summary>
		private void PerformDelete(DataEntryViewItem dataEntryViewItem, DataEntry dataEntryToDelete)
		{
			var entities = new List<MiriRa.Entity.IEntityDefinition>();
			var entries = new List<DataEntry>();

			// A top-level editor removes the row from its own model further down, so only nested
			// editors list the owner and row here.
			if (this.RelationshipType != DataValueColumnType.None)
			{
				entities.Add(dataEntryToDelete.Owner);
				entries.Add(dataEntryToDelete);
			}

			AddAllRelatedEntityDataEntries(dataEntryToDelete, entries, entities);

			// Child rows are also referenced from the parent's value, so the parent's owner must
			// be checked out too.
			if (this.RelationshipType == DataValueColumnType.Child || this.RelationshipType == DataValueColumnType.ChildList)
			{
				entities.Add(this.ParentDataEntry.Owner);
			}

			using (WaitCursor.StartWait())
			{
				if (this.AreAllModelsAvailableForCheckout(entities))
				{
					this.SourceEditor.CheckOut();

					if (this.RelationshipType == DataValueColumnType.Child || this.RelationshipType == DataValueColumnType.ChildList)
					{
						entities.Add(this.ParentDataEntry.Owner);
					}

					foreach (var entity in entities)
					{
						if (this.GetVersionControlStatus(entity).VersionControlStatus.HasFlag(VersionControlStatus.Available))
						{
							LibraryDefinitionService.Current.CheckOut(entity, ProjectDefinition.Current);
						}

						if (this.GetVersionControlStatus(entity).VersionControlStatus.IsChangeAllowed())
						{
							MiriRa.Entity.IEntityDefinition clone;
							if (this.SourceEditor.ModelDefinitionsWithPendingChanges.ContainsKey(entity.Id))
							{
								clone = this.SourceEditor.ModelDefinitionsWithPendingChanges[entity.Id];
							}
							else
							{
								clone = (MiriRa.Entity.IEntityDefinition)entity.Clone();
							}

							foreach (var entry in entries)
							{
								if (entry.Owner.Id == clone.Id)
								{
									clone.DataEntries.Remove(entry);
								}
							}

							// When the clone is the parent's entity, deselecting the item routes,
							// if it is subscribed, through DataEntryViewItemPropertyChanged. That
							// removes the row's id from the parent's value.
							if (this.ParentDataEntry != null && this.ParentDataEntry.Owner.Id == clone.Id)
							{
								dataEntryViewItem.IsSelected = false;
							}

							this.SourceEditor.ModelDefinitionsWithPendingChanges[clone.Id] = clone;
						}
					}

					if (this.CheckOut())
					{
						if (this.RelationshipType == DataValueColumnType.Child || this.RelationshipType == DataValueColumnType.ChildList)
						{
							dataEntryViewItem.IsSelected = false;
						}

						this.DataEntryViewItems.Remove(dataEntryViewItem);
						this.ModelDefinition.DataEntries.Remove(dataEntryToDelete);
						this.EnsureNewRowExists();
					}

					// The change event is raised even when CheckOut refused, so the source editor
					// sees the pending-copy edits.
					this.SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
				}
			}
		}

		/// <summary>
		/// Scans every entity in the operating context for properties whose type resolves to this
		/// editor's entity. Simple reference properties and child-entity properties are scanned in
		/// separate loops, and each break ends that loop's scan for the entity after its first
		/// referencing hit.
		/// </summary>
		private List<INamespaceProvider> FindDependentEntities(DataEntry entryToDelete)
		{
			var dependentEntities = new List<INamespaceProvider>();

			// Check if any referencing properties on other entities are currently referencing this data entry.
			var entities = EntityDefinitionService.Current.RetrieveDefinitions(this.OperatingContext);

			foreach (var entity in entities)
			{
				foreach (var referencingProperty in entity.Properties.OfType<SimpleEntityDefinitionProperty>())
				{
					if (referencingProperty.DataType.InnerTypeDefinition.IsEntity())
					{
						var entityTypeDefinition = referencingProperty.DataType.InnerTypeDefinition.Unwrap() as IComplexTypeDefinition;
						if (entityTypeDefinition != null && entityTypeDefinition.Id.Equals(this.ModelDefinition.Id))
						{
							if (HasReferenceTo(entity, referencingProperty, entryToDelete))
							{
								dependentEntities.Add(entity);
								break;
							}
						}
					}
				}

				foreach (var referencingProperty in entity.Properties.OfType<ChildEntityDefinitionProperty>())
				{
					var childEntityTypeDefinition = referencingProperty.ChildEntityDefinition;

					if (childEntityTypeDefinition != null && childEntityTypeDefinition.Id.Equals(this.ModelDefinition.Id))
					{
						if (HasReferenceTo(entity, referencingProperty, entryToDelete))
						{
							dependentEntities.Add(entity);
							break;
						}
					}
				}
			}

			return dependentEntities;
		}

		/// <summary>
		/// The new row gets a fresh GUID id and one value per data-entry property. It is added both
		/// to the model and, marked as placeholder, to the grid. Unsubscribing before subscribing
		/// keeps the handler from being attached twice.
		/// </summary>
		private void CreateNewRow()
		{
			var dataEntryProperties = this.ModelDefinition.Properties.SimpleProperties.Union<EntityDefinitionProperty>(this.ModelDefinition.Properties.ChildEntityProperties).Where(property => property.SupportsDataEntry);

			var dataEntry = new DataEntry(DataEntryType.Composition, GuidIdentifier.NewGuid, dataEntryProperties.Select(property => property.Id), this.ModelDefinition);

			this.ChangeMonitor.MonitorCollection<DataValueKeyedCollection, DataValue>(dataEntry.DataValues);
			foreach (var dataValue in dataEntry.DataValues)
			{
				dataValue.PropertyChanged -= this.HandleDataValueUpdatedEvent;
				dataValue.PropertyChanged += this.HandleDataValueUpdatedEvent;
			}

			this.ModelDefinition.DataEntries.Add(dataEntry);

			var dataEntryViewItem = new DataEntryViewItem(dataEntry, this.RelationshipType) { IsPlaceHolder = true };

			// Selection handling is wired only for child editors, where selecting the row writes
			// it into the parent.
			if (this.RelationshipType == DataValueColumnType.Child || this.RelationshipType == DataValueColumnType.ChildList)
			{
				dataEntryViewItem.PropertyChanged += this.DataEntryViewItemPropertyChanged;
			}

			this.DataEntryViewItems.Add(dataEntryViewItem);
		}

		/// <summary>
		/// Writes a selection change into the parent row's value. Nothing happens without a parent,
		/// in a read-only editor, or when the parent's entity cannot be changed. The parent's
		/// entity is checked out first when it is available and no later version exists.
		/// </summary>
		private void UpdateParentFromDataEntryViewItemSelectionChanged(DataEntryViewItem dataEntryViewItem)
		{
			if (dataEntryViewItem != null)
			{
				if (this.ParentDataEntry != null && !this.IsReadOnly)
				{
					var parentStatus = this.GetVersionControlStatus(this.ParentDataEntry.Owner);

					// If necessary, perform a check-out of the parent for the most recent version.
					if (parentStatus.VersionControlStatus.HasFlag(VersionControlStatus.Available) && !parentStatus.LaterVersionExists)
					{
						using (WaitCursor.StartWait())
						{
							LibraryDefinitionService.Current.CheckOut(this.ParentDataEntry.Owner, ProjectDefinition.Current);
						}
					}

					parentStatus = this.GetVersionControlStatus(this.ParentDataEntry.Owner);

					if (parentStatus.VersionControlStatus.IsChangeAllowed())
					{
						if (this.CheckParentExistence(dataEntryViewItem))
						{
							return;
						}

						var dataValue = this.ParentDataEntry.DataValues[this.ParentPropertyId];

						// A real row whose values are all null is forced back to unselected. Its
						// handler is detached meanwhile, so this reset does not re-enter this
						// method.
						if (!dataEntryViewItem.IsPlaceHolder)
						{
							// Unhook existing event handler to avoid duplicate firing during reset.
							if (dataEntryViewItem.Values.All(value => value.Value == null))
							{
								dataEntryViewItem.PropertyChanged -= this.DataEntryViewItemPropertyChanged;
								dataEntryViewItem.IsSelected = false;
								dataEntryViewItem.PropertyChanged += this.DataEntryViewItemPropertyChanged;
							}
						}

						if (this.IsList)
						{
							if (dataEntryViewItem.IsSelected)
							{
								// An existing IList<object> value is updated in place; otherwise a
								// new list is started. The Contains checks keep each id in the
								// list at most once, so selecting an item on an empty value yields
								// [id].
								var listOfValues = dataValue.Value as IList<object> ?? new List<object>();
								if (!listOfValues.Contains(dataEntryViewItem.DataEntry.Id))
								{
									listOfValues.Add(dataEntryViewItem.DataEntry.Id);
								}

								dataValue.Value = listOfValues;
								this.ParentDataEntry.DataValues.Remove(dataValue);
								this.ParentDataEntry.DataValues.Add(dataValue);
							}
							else
							{
								var listOfValues = dataValue.Value as IList<object> ?? new List<object>();
								if (listOfValues.Contains(dataEntryViewItem.DataEntry.Id))
								{
									listOfValues.Remove(dataEntryViewItem.DataEntry.Id);
								}

								dataValue.Value = listOfValues;
								this.ParentDataEntry.DataValues.Remove(dataValue);
								this.ParentDataEntry.DataValues.Add(dataValue);
							}
						}
						else
						{
							// Single-valued parent. Selecting stores the row's id; deselecting
							// clears the value only if it still holds this id. Deselecting B while
							// the value is A leaves A.
							if (dataEntryViewItem.IsSelected)
							{
								dataValue.Value = dataEntryViewItem.DataEntry.Id;
							}
							else if (dataEntryViewItem.DataEntry.Id.Equals(dataValue.Value))
							{
								dataValue.Value = null;
							}
						}

						// The source editor's own model is saved anyway, so only other entities go
						// into the pending dictionary.
						if (!this.SourceEditor.ModelDefinition.Id.Equals(this.ParentDataEntry.Owner.Id))
						{
							this.SourceEditor.ModelDefinitionsWithPendingChanges[this.ParentDataEntry.Owner.Id] = this.ParentDataEntry.Owner;
						}
					}
				}
			}
		}

		private void NavigateBack()
		{
			this.CleanupEntity(this.ModelDefinition);

			NavigationService.Current.Close(this);
		}

		private bool CanNavigateBack()
		{
			return this.Region != null && NavigationService.Current.IsBackwardNavigationAllowed(this.Region.RegionManager, RegionNames.EntityEditorDataTabRegion);
		}

		/// <summary>
		/// Placeholder rows are removed from the entity and from the grid with both change monitors
		/// paused. ToList takes a snapshot, so removing while iterating is allowed. Grid items are
		/// deselected before removal.
		/// </summary>
		private void CleanupEntity(MiriRa.Entity.IEntityDefinition entity)
		{
			this.ChangeMonitor.Pause();
			this.SourceEditor.ChangeMonitor.Pause();

			foreach (var entry in entity.DataEntries.Where(entry => entry.IsPlaceHolder).ToList())
			{
				entity.DataEntries.Remove(entry);
			}

			foreach (var item in this.DataEntryViewItems.Where(item => item.IsPlaceHolder).ToList())
			{
				item.IsSelected = false;
				this.DataEntryViewItems.Remove(item);
			}

			this.OnPropertyChanged(nameof(this.DataEntryViewItems));

			this.SourceEditor.ChangeMonitor.Resume();
			this.ChangeMonitor.Resume();
		}

		/// <summary>
		/// Drops rows that were edited but now have every value null. Such rows differ from
		/// placeholders, which CleanupEntity removes.
		/// </summary>
		private void RemoveEmptyEntries(MiriRa.Entity.IEntityDefinition entity)
		{
			foreach (var emptyEntry in entity.DataEntries.Where(entry => !entry.IsPlaceHolder && entry.DataValues.All(dataValue => dataValue.Value == null)).ToList())
			{
				entity.DataEntries.Remove(emptyEntry);
			}

			foreach (var emptyItem in this.DataEntryViewItems.Where(item => !item.IsPlaceHolder && item.Values.All(dataValue => dataValue.Value == null)).ToList())
			{
				emptyItem.IsSelected = false;
				this.DataEntryViewItems.Remove(emptyItem);
			}
		}

		/// <summary>
		/// Shown when the entity cannot be checked out because the local copy is not the latest.
		/// The editor also becomes read-only.
		/// </summary>
		private void NotifyOutOfDateEntity()
		{
			ConfirmationDialogService.Current.Show(
				ConfirmationType.Ok,
				"The entity cannot be checked out for editing.",
				"Sync this project and try again.");

			this.IsReadOnly = true;
		}

		/// <summary>
		/// Builds the grid items in one of three modes. Child and ChildList editors show only rows
		/// the parent value points at. Top-level editors show every row of the model, with value
		/// handlers attached. Entity and EntityList editors show every row of every entity in the
		/// graph, using pending copies when present.
		/// </summary>
		private void BindDataEntries()
		{
			this.IsInitializing = true;
			this.ChangeMonitor.Pause();
			this.SourceEditor.ChangeMonitor.Pause();

			this.DataEntryViewItems = new ObservableCollection<DataEntryViewItem>();

			if (this.RelationshipType == DataValueColumnType.Child || this.RelationshipType == DataValueColumnType.ChildList)
			{
				// The parent row no longer holds the property, so the editor closes itself and
				// binding stops here.
				if (this.CheckParentExistence(null))
				{
					return;
				}

				var dataValue = this.ParentDataEntry.DataValues[this.ParentPropertyId];

				if (dataValue != null && dataValue.Value != null)
				{
					if (this.RelationshipType == DataValueColumnType.Child && dataValue.Value != null)
					{
						this.BindParentEvent(dataValue.Value);
					}
					else
					{
						if (dataValue.Value is List<object> listOfValues)
						{
							foreach (var subValue in listOfValues)
							{
								this.BindParentEvent(subValue);
							}
						}
					}
				}
			}
			else if (this.RelationshipType != DataValueColumnType.EntityList && this.RelationshipType != DataValueColumnType.Entity)
			{
				foreach (var dataEntry in this.ModelDefinition.DataEntries)
				{ // Bind to existing data
					var newDataEntryViewItem = new DataEntryViewItem(dataEntry, this.RelationshipType);
					foreach (var dataValue in dataEntry.DataValues)
					{
						dataValue.PropertyChanged -= this.HandleDataValueUpdatedEvent;
						dataValue.PropertyChanged += this.HandleDataValueUpdatedEvent;
					}

					newDataEntryViewItem.PropertyChanged += this.DataEntryViewItemPropertyChanged;
					this.DataEntryViewItems.Add(newDataEntryViewItem);
				}
			}
			else
			{
				// Rows from the whole graph are offered for selection; their values get no edit
				// handlers.
				var entities = EntityDefinitionService.Current.FindEntityGraph(this.ModelDefinition, this.OperatingContext);

				foreach (var entity in entities)
				{
					MiriRa.Entity.IEntityDefinition clone;
					if (this.SourceEditor.ModelDefinitionsWithPendingChanges.ContainsKey(entity.Id))
					{
						clone = this.SourceEditor.ModelDefinitionsWithPendingChanges[entity.Id];
					}
					else
					{
						clone = (MiriRa.Entity.IEntityDefinition)entity.Clone();
					}

					foreach (var dataEntry in clone.DataEntries)
					{
						var newDataEntryViewItem = new DataEntryViewItem(dataEntry, this.RelationshipType);

						newDataEntryViewItem.PropertyChanged += this.DataEntryViewItemPropertyChanged;
						this.DataEntryViewItems.Add(newDataEntryViewItem);
					}
				}
			}

			this.EnsureNewRowExists();

			if (this.ParentDataEntry != null)
			{
				if (this.CheckParentExistence(null))
				{
					return;
				}
			}

			// Items whose ids appear in the parent value are marked selected. IsInitializing is
			// still true, so DataEntryViewItemPropertyChanged ignores these changes and the parent
			// is not rewritten.
			this.CheckListValueForSelection();

			this.OnPropertyChanged(nameof(this.DataEntryViewItems));

			this.SourceEditor.ChangeMonitor.Resume();
			this.ChangeMonitor.Resume();
			this.IsInitializing = false;
		}

		/// <summary>
		/// Selects every item referenced by the parent value, whether it is a List&lt;object&gt; of
		/// ids or a single value.
		/// </summary>
		private void CheckListValueForSelection()
		{
			if (this.ParentDataEntry != null)
			{
				var dataValue = this.ParentDataEntry.DataValues[this.ParentPropertyId];
				if (dataValue.Value is List<object> listOfValues)
				{
					foreach (var subValue in listOfValues)
					{
						this.ToggleViewItemSelection(subValue);
					}
				}
				else
				{
					if (dataValue.Value != null)
					{
						this.ToggleViewItemSelection(dataValue.Value);
					}
				}
			}
		}

		/// <summary>
		/// Returns true after closing the editor when the parent row has lost the property and back
		/// navigation is allowed. The given item's selection handler is detached before closing.
		/// </summary>
		private bool CheckParentExistence(DataEntryViewItem currentDataEntryViewItem = null)
		{
			if (!this.ParentDataEntry.DataValues.Contains(this.ParentPropertyId) && this.CanNavigateBack())
			{
				if (currentDataEntryViewItem != null)
				{
					currentDataEntryViewItem.PropertyChanged -= this.DataEntryViewItemPropertyChanged;
				}

				this.NavigateBack();
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Resolves an id to a row of this model and adds a selectable grid item with value
		/// handlers for it. Values that are not Identifiers and ids with no matching row are
		/// ignored.
		/// </summary>
		private void BindParentEvent(object value)
		{
			if (value is Identifier valueIdentifier)
			{
				var sourceEntry = this.ModelDefinition.DataEntries.FirstOrDefault(entry => entry.Id == valueIdentifier);
				if (sourceEntry != null)
				{
					foreach (var dataValue in sourceEntry.DataValues)
					{
						dataValue.PropertyChanged -= this.HandleDataValueUpdatedEvent;
						dataValue.PropertyChanged += this.HandleDataValueUpdatedEvent;
					}

					var dataEntryViewItem = new DataEntryViewItem(sourceEntry, this.RelationshipType);
					dataEntryViewItem.PropertyChanged += this.DataEntryViewItemPropertyChanged;
					this.DataEntryViewItems.Add(dataEntryViewItem);
				}
			}
		}

		/// <summary>
		/// Only ever sets IsSelected to true, and only for an item whose row id equals the given
		/// Identifier.
		/// </summary>
		private void ToggleViewItemSelection(object value)
		{
			if (value is Identifier id)
			{
				var dataEntryViewItem = this.DataEntryViewItems.FirstOrDefault(viewItem => viewItem.DataEntry.Id == id);
				if (dataEntryViewItem != null)
				{
					dataEntryViewItem.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// True for a simple property with a list data type or for a child property marked as a
		/// list. That tells the nested editor whether the parent value holds a list of ids or a
		/// single id.
		/// </summary>
		private bool DetermineIsList(EntityDefinitionProperty parentProperty)
		{
			if (parentProperty is SimpleEntityDefinitionProperty property && property.DataType.IsList())
			{
				return true;
			}

			if (parentProperty is ChildEntityDefinitionProperty childProperty && childProperty.IsList)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Before a save, placeholders and all-null rows are removed from this model and from every
		/// pending entity.
		/// </summary>
		private void HandlePreSaveEvent(object sender, EventArgs e)
		{
			this.CleanupEntity(this.ModelDefinition);
			this.RemoveEmptyEntries(this.ModelDefinition);

			foreach (var entity in this.SourceEditor.ModelDefinitionsWithPendingChanges.Values)
			{
				this.CleanupEntity(entity);
				this.RemoveEmptyEntries(entity);
			}
		}

		/// <summary>
		/// Only IsSelected changes after initialization count. They mark the source editor changed
		/// and are then written into the parent row.
		/// </summary>
		private void DataEntryViewItemPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (!this.IsInitializing && args.PropertyName == nameof(DataEntryViewItem.IsSelected))
			{
				this.SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();

				var selectedItem = sender as DataEntryViewItem;
				this.UpdateParentFromDataEntryViewItemSelectionChanged(selectedItem);
			}
		}
	}
}
