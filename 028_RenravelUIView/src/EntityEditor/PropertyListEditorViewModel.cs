/*
 * Abstract base view model that lists a model definition's managed properties for display and
 * editing. SynchronizeData rebuilds the shared Properties collection with inherited or merged
 * properties first and owned properties after them, each group sorted by name. It also refreshes
 * the enumeration-entries key and raises change notifications. The add and edit commands both go
 * to the abstract EditProperty. Delete goes through DeleteProperty, which calls the
 * OnDeleteProperty hook, removes the property from the model, resynchronizes and publishes a
 * PropertyUpdatedEvent. Subclasses supply editing and navigation, and can widen change monitoring
 * through ConfigureChangeMonitor.
 */
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using MiriRa.Entity;
using MiriRa.Enumeration;
using Renravel.UI.Common.UserControls;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Renravel.UI.View.EntityEditor
{
	//------------------------------------------------------------------------------------------------------------------
	public abstract class PropertyListEditorViewModel<TModelDefinition> : ModelEditorComponentViewModel<TModelDefinition>, IPropertyListEditorViewModel<TModelDefinition> where TModelDefinition : class, IPropertiesProviderModelDefinition
	{
		//------------------------------------------------------------------------------------------------------------------
		private DelegateCommand<IEntityDataItem> deletePropertyCommand;
		private DelegateCommand<IEntityDataItem> navigateToModelCommand;
		private DelegateCommand<IEntityDataItem> editPropertyCommand;
		private DelegateCommand addPropertyCommand;
		/// <summary>
		/// The same collection instance is kept and refilled on each synchronization once it has
		/// been created.
		/// </summary>
		private ObservableCollection<IEntityDataItem> properties;
		/// <summary>
		/// Holds the entries key of an enumeration model, or an empty string for any other model.
		/// </summary>
		private string enumerationEntriesKey;
		//------------------------------------------------------------------------------------------------------------------
		public DelegateCommand<IEntityDataItem> DeletePropertyCommand
		{
			get => deletePropertyCommand;
			set
			{
				OnPropertyChanging(nameof(DeletePropertyCommand));
				if (Equals(DeletePropertyCommand, value))
					return;

				deletePropertyCommand = value;
				OnPropertyChanged(nameof(DeletePropertyCommand));
			}
		}
		public DelegateCommand<IEntityDataItem> NavigateToModelCommand
		{
			get => navigateToModelCommand;
			set
			{
				OnPropertyChanging(nameof(NavigateToModelCommand));
				if (Equals(NavigateToModelCommand, value))
					return;

				navigateToModelCommand = value;
				OnPropertyChanged(nameof(NavigateToModelCommand));
			}
		}
		public DelegateCommand<IEntityDataItem> EditPropertyCommand
		{
			get => editPropertyCommand;
			set
			{
				OnPropertyChanging(nameof(EditPropertyCommand));
				if (Equals(EditPropertyCommand, value))
					return;

				editPropertyCommand = value;
				OnPropertyChanged(nameof(EditPropertyCommand));
			}
		}
		public DelegateCommand AddPropertyCommand
		{
			get => addPropertyCommand;
			set
			{
				// This setter compares by reference and checks equality before raising
				// PropertyChanging.
				if (addPropertyCommand == value)
					return;

				OnPropertyChanging(nameof(AddPropertyCommand));
				addPropertyCommand = value;
				OnPropertyChanged(nameof(AddPropertyCommand));
			}
		}

		public ObservableCollection<IEntityDataItem> Properties
		{
			get => properties;
			set
			{
				OnPropertyChanging(nameof(Properties));
				if (Equals(Properties, value))
					return;

				properties = value;
				OnPropertyChanged(nameof(Properties));
			}
		}
		/// <summary>
		/// Computed from ModelDefinition on every read, so SynchronizeData raises its change
		/// notification explicitly.
		/// </summary>
		public bool IsOwnerAnExtendedEnumeration => ModelDefinition is ExtendedEnumerationEntityDefinition;

		public string EnumerationEntriesKey
		{
			get => enumerationEntriesKey;
			// Only SynchronizeData assigns this. The comparison is ordinal, so a change in letter
			// case counts as a new value.
			private set
			{
				if (string.Equals(enumerationEntriesKey, value, StringComparison.Ordinal))
					return;

				OnPropertyChanging(nameof(EnumerationEntriesKey));
				if (string.Equals(enumerationEntriesKey, value, StringComparison.Ordinal))
					return;

				enumerationEntriesKey = value;
				OnPropertyChanged(nameof(EnumerationEntriesKey));
			}
		}
		//------------------------------------------------------------------------------------------------------------------
		public PropertyListEditorViewModel(IPropertyListEditorView view) : base(view)
		{
		}
		//------------------------------------------------------------------------------------------------------------------
		[SuppressMessage("Major Bug", "S3168:\"async\" methods should not return \"void\"", Justification = "Base class method requires this signature")]
		protected override void Initialize()
		{
			base.Initialize();

			Title = "Properties";

			// Stamped with the current DateTime ticks each time the view model initializes.
			LastUpdateTimestamp = DateTime.Now.Ticks;
		}
		//------------------------------------------------------------------------------------------------------------------
		protected override void ConfigureCommands()
		{
			base.ConfigureCommands();

			NavigateToModelCommand = new DelegateCommand<IEntityDataItem>(ExecuteNavigateToModelCommand);
			AddPropertyCommand = new DelegateCommand(ExecuteAddPropertyCommand);
			EditPropertyCommand = new DelegateCommand<IEntityDataItem>(ExecuteEditPropertyCommand);
			// Delete is the only command with a CanExecute predicate, and it is disabled while
			// SourceEditor.IsLocked is true.
			DeletePropertyCommand = new DelegateCommand<IEntityDataItem>(ExecuteDeletePropertyCommand, CanExecuteDeletePropertyCommand);
		}
		//------------------------------------------------------------------------------------------------------------------
		protected virtual void ConfigureChangeMonitor()
		{
			// Tells ChangeMonitor to watch the model's property collection; this runs at the start
			// of every synchronization.
			ChangeMonitor.MonitorCollection<EntityDefinitionPropertyCollection, EntityDefinitionProperty>(ModelDefinition.Properties);
		}
		//------------------------------------------------------------------------------------------------------------------
		protected override void SynchronizeData()
		{
			// IsInitializing stays true for the whole rebuild and is reset at the end.
			IsInitializing = true;

			ConfigureChangeMonitor();

			// The existing collection is cleared instead of replaced, so bindings keep pointing at
			// the same instance.
			if (Properties != null)
				Properties.Clear();
			else
				Properties = new ObservableCollection<IEntityDataItem>();

			List<EntityDefinitionProperty> ownedProperties = new List<EntityDefinitionProperty>();
			// Properties has just been emptied, so the All(...) test passes for every property.
			// Which list a property joins therefore depends only on the IsInherited and IsMerged
			// flags.
			ownedProperties.AddRange(ModelDefinition.Properties.ManagedProperties.Where(x => !x.IsInherited && !x.IsMerged && Properties.All(oldProperty => !oldProperty.Equals(x))));

			List<EntityDefinitionProperty> overriddenProperties = new List<EntityDefinitionProperty>();
			overriddenProperties.AddRange(ModelDefinition.Properties.ManagedProperties.Where(x => (x.IsInherited || x.IsMerged) && Properties.All(oldProperty => !oldProperty.Equals(x))));

			// Overridden properties are added before owned ones. For example, inherited "Name" and
			// owned "Age" and "Id" come out as Name, Age, Id.
			Properties.AddRange(overriddenProperties.OrderBy(property => property.Name));
			Properties.AddRange(ownedProperties.OrderBy(property => property.Name));

			EnumerationEntityDefinition enumerationEntityDefinition = ModelDefinition as EnumerationEntityDefinition;
			// A model that is not an EnumerationEntityDefinition, or one whose EnumerationEntries
			// is null, gets an empty key.
			if (enumerationEntityDefinition != null && enumerationEntityDefinition.EnumerationEntries != null)
				EnumerationEntriesKey = enumerationEntityDefinition.EnumerationEntries.Key;
			else
				EnumerationEntriesKey = string.Empty;

			// These notifications are raised by hand because a reused collection never goes
			// through the Properties setter.
			OnPropertyChanged(nameof(Properties));
			OnPropertyChanged(nameof(IsOwnerAnExtendedEnumeration));
			OnPropertyChanged(nameof(EnumerationEntriesKey));

			IsInitializing = false;
		}
		//------------------------------------------------------------------------------------------------------------------
		protected abstract void EditProperty(EntityDefinitionProperty editedProperty);
		//------------------------------------------------------------------------------------------------------------------
		protected virtual void OnDeleteProperty(EntityDefinitionProperty deletedProperty) { }
        //------------------------------------------------------------------------------------------------------------------
        protected virtual void DeleteProperty(EntityDefinitionProperty property)
        {
            // The hook runs before removal, so an override still finds the property in the model
            // definition.
            OnDeleteProperty(property);
            ModelDefinition.Properties.RemoveManagedProperty(property);
            // Rebuilds the displayed list from the model so that the removed property disappears
            // from it.
            SynchronizeData();

            // The published event carries the model id, the removed property, null as the new
            // value and PropertyChangeType.Delete.
            PropertyUpdatedEvent.PublishEvent(new PropertyUpdatedEventData(ModelDefinition.Id, property, null, PropertyChangeType.Delete));
        }
		//------------------------------------------------------------------------------------------------------------------
		protected abstract void ExecuteNavigateToModelCommand(IEntityDataItem entityDataItem);
        //------------------------------------------------------------------------------------------------------------------
        protected virtual void ExecuteDeletePropertyCommand(IEntityDataItem deletedItem)
        {
            // Any item that is not an EntityDefinitionProperty sets SelectedProperty to null, and
            // nothing is deleted.
            SourceEditor.SelectedProperty = deletedItem as EntityDefinitionProperty;

            if (SourceEditor.SelectedProperty != null)
            {
                EntityDefinitionProperty property = SourceEditor.SelectedProperty as EntityDefinitionProperty;
                DeleteProperty(property);
            }
        }
		//------------------------------------------------------------------------------------------------------------------
		private bool CanExecuteDeletePropertyCommand(IEntityDataItem sender)
		{
			// Deleting is allowed whenever the source editor is not locked, whatever item is
			// passed.
			return !SourceEditor.IsLocked;
		}
		//------------------------------------------------------------------------------------------------------------------
		private void ExecuteEditPropertyCommand(IEntityDataItem sender)
		{
			// Items that are not EntityDefinitionProperty instances are ignored.
			if (sender is EntityDefinitionProperty editedProperty)
				EditProperty(editedProperty);
		}
		//------------------------------------------------------------------------------------------------------------------
		private void ExecuteAddPropertyCommand()
		{
			// Passing null tells EditProperty implementations that a new property is being added
			// rather than an existing one edited.
			EditProperty(null);
		}
		//------------------------------------------------------------------------------------------------------------------
	}
	//------------------------------------------------------------------------------------------------------------------
	internal abstract class PropertiesProviderListEditorViewModel : PropertyListEditorViewModel<IPropertiesProviderModelDefinition>
	{
		//------------------------------------------------------------------------------------------------------------------
		protected PropertiesProviderListEditorViewModel(IPropertyListEditorView view) : base(view)
		{
		}
		//------------------------------------------------------------------------------------------------------------------
	}
	//------------------------------------------------------------------------------------------------------------------
}

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// Event type that DeleteProperty publishes with PropertyUpdatedEventData; its publishing
    /// behaviour comes from CompositeEventBase.
    /// </summary>
    public class PropertyUpdatedEvent : CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData> { }
}
