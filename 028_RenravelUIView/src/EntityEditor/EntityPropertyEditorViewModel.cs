/*
 * Edits one property of an entity definition and writes the result back into that definition.
 * Setting ModelDefinition takes a snapshot clone, rebuilds the offered data types and refreshes
 * the candidate child entities. On commit, a non-enumeration definition is first amended on
 * throwaway clones, and DestructiveChangeHandler tests the old and new property against
 * SourceEditor's pending definitions. If any change has a description, the user confirms through a
 * dialog; otherwise PerformChanges runs at once. PerformChanges amends the live definition,
 * applies the stored changes, publishes a PropertyUpdatedEvent and closes the editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.BoundedContext;
using MiriRa.Data;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.Events;
using MiriRa.TypeDefinition;
using Renravel.UI.Common.UserControls.EntityEditorComponent;

// ReSharper disable InconsistentNaming

namespace Renravel.UI.View.EntityEditor
{
	public class EntityPropertyEditorViewModel : PropertyEditorViewModel<IEntityDefinition>, IEntityPropertyEditorViewModel
	{ 
		private readonly ITypeDefinitionService _typeDefinitionService;
		/// <summary>
		/// Result of the last change test, kept in a field so PerformChanges can still reach it
		/// when the confirmation dialog calls back later.
		/// </summary>
		private List<DestructiveChange> _changes;
		private IEntityDefinition _modelDefinition;
		private IOperatingContext _operatingContext;
		/// <summary>
		/// Snapshot taken whenever ModelDefinition is set; commits clone it again, so the before
		/// and after states used for the test never touch the live definition.
		/// </summary>
		private IEntityDefinition _modelDefinitionClone;

		/// <summary>
		/// Created on first read around the base context; every later read returns that same
		/// instance.
		/// </summary>
		public override IOperatingContext OperatingContext => _operatingContext ?? (_operatingContext = new EntityEditorOperatingContext(base.OperatingContext));

		public override bool AllowRelationships => true;

		public override IEntityDefinition ModelDefinition
		{
			get => _modelDefinition;
			set
			{
				// Returning early on an equal value avoids re-cloning and rebuilding the data type
				// list.
				if (Equals(_modelDefinition, value))
				{
					return;
				}

				OnPropertyChanging();
				_modelDefinition = value;
				OnPropertyChanged();
				// The snapshot is taken before the data types and relationship options are rebuilt
				// for the new definition.
				_modelDefinitionClone = (IEntityDefinition) _modelDefinition.Clone();
				SynchronizeDataTypes();
				OnModelDefinitionChanged();
			}
		}

		private IEntityEditorComponentSource _sourceEditor;
		/// <summary>
		/// Both the change test and PerformChanges read its ModelDefinitionsWithPendingChanges, so
		/// it has to be set before a non-enumeration property is committed.
		/// </summary>
		public IEntityEditorComponentSource SourceEditor
		{
			get => _sourceEditor;
			set
			{
				if (Equals(_sourceEditor, value))
				{
					return;
				}

				OnPropertyChanging();
				_sourceEditor = value;
				OnPropertyChanged();
			}
		}

		public EntityPropertyEditorViewModel(IPropertyEditorView view, ITypeDefinitionService typeDefinitionService) : base(view)
		{
			_typeDefinitionService = typeDefinitionService;
		}

		public override void CommitChanges()
		{
			try
			{
				PerformCommitChanges();
			}
			catch (Exception ex)
			{
				// The runtime type name is fetched through ExceptionLogger.Try, the exception is
				// logged with it, and the original exception is rethrown.
				var viewTypeName = ExceptionLogger.Try(() => GetType().Name);
				ex.LogException("committing changes in [{0}]", viewTypeName);
				throw;
			}
		}

		protected override void OnModelDefinitionChanged()
		{
			// Indicator adapters are removed from DataTypes first, then the child entity choices
			// are rebuilt.
			RemoveExtensionTypeIndicatorTypeDefinitionAdapters();
			PopulateRelationshipOptions();
		}

		protected override void PopulateRelationshipOptions()
		{
			var inheritedEntities = new List<IEntityDefinition>();

			// An inherited or merged property is limited to its child entity's descendants plus
			// its extensions, each added once.
			if (IsInherited || IsMerged)
			{
				IEntityDefinition entityDefinition = null;

				if (IsInherited)
				{
					// If the inherited source is not a child entity property, no child entity is
					// found, the candidate list stays empty, and EntityDefinitions ends up
					// cleared.
					if (Property.InheritedFrom is ChildEntityDefinitionProperty inheritedChildEntityDefinitionProperty)
					{
						entityDefinition = inheritedChildEntityDefinitionProperty.ChildEntityDefinition;
					}
				}
				else if (IsMerged)
				{
					entityDefinition = ChildEntityDefinition;
				}

				if (entityDefinition != null)
				{
					inheritedEntities = EntityDefinitionService.Current.FindDescendants(entityDefinition, OperatingContext, true).ToList();

					foreach (var extension in EntityDefinitionService.Current.FindAllExtensions(entityDefinition, OperatingContext, true))
					{
						if (!inheritedEntities.Contains(extension))
						{
							inheritedEntities.Add(extension);
						}
					}
				}
			}
			else
			{
				// Child entities already used by any child property of the model are left out,
				// including this property's own target, which is then appended after the
				// name-sorted list. Example: the model has children A and B and this property
				// targets B, so the list becomes the other valid entities sorted by name, followed
				// by B.
				inheritedEntities = EntityDefinitionService.Current.RetrieveDefinitions(OperatingContext)
					.Filter().Using(new ValidChildEntityFilter(ModelDefinition, OperatingContext))
					.Where(entityDefinition => ModelDefinition.Properties.ChildEntityProperties.All(child => child.ChildEntityDefinition.Id != entityDefinition.Id))
					.OrderBy(entityDefinition => entityDefinition.Name)
					.ToList();

				if (ChildEntityDefinition != null)
				{
					inheritedEntities.Add(ChildEntityDefinition);
				}
			}

			// EntityDefinitions is updated in place: entries no longer offered are removed and new
			// ones are appended, while entries present in both keep their existing instances.
			EntityDefinitions.RemoveWhere(oldEntity => inheritedEntities.ToList().All(newEntity => !newEntity.Equals(oldEntity)));

			foreach (var newEntity in inheritedEntities.Where(newEntity => EntityDefinitions.All(existingEntity => !newEntity.Equals(existingEntity))))
			{
				EntityDefinitions.Add(newEntity);
			}
		}

		protected override void SynchronizeDataTypes()
		{
			// The selection is saved and restored by equality after the list is rebuilt; if the
			// old type is no longer offered, SelectedDataType becomes null.
			var selectedType = SelectedDataType;

			DataTypes.Clear();

			IEnumerable<ITypeDefinition> typeDefinitions;
			// Enumeration entities may only use built-in types, excluding test types.
			if (ModelDefinition is EnumerationEntityDefinition)
			{
				typeDefinitions = TypeDefinitionService.Current.RetrieveDeclarableDataTypes(OperatingContext)
					.Where(typeDefinition => typeDefinition.IsBuiltIn() && !(typeDefinition is TestTypeDefinition));
			}
			else
			{
				// An inherited or merged simple property takes its choices from the property
				// itself: list-enabled types if its type is a list, otherwise suitable types.
				if(Property != null && (Property.IsInherited || Property.IsMerged) && Property is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
				{
					typeDefinitions = simpleEntityDefinitionProperty.DataType.IsList()
						? simpleEntityDefinitionProperty.RetrieveListEnabledDataTypes(OperatingContext)
						: simpleEntityDefinitionProperty.DetermineSuitableDataTypes(OperatingContext);
				}
				else if(IsList)
				{
					// List properties may only use non-built-in types that are neither data
					// transfer adapters nor test types.
					typeDefinitions = _typeDefinitionService.RetrieveDeclarableDataTypes(OperatingContext)
						.Where(typeDefinition => !typeDefinition.IsBuiltIn()
						&& !(typeDefinition is DataTransferTypeDefinitionAdapter)
						&& !(typeDefinition is TestTypeDefinition));
				}
				else
				{
					typeDefinitions = _typeDefinitionService.RetrieveDeclarableDataTypes(OperatingContext)
						.Where(typeDefinition =>
							!(typeDefinition is DataTransferTypeDefinitionAdapter)
							&& !(typeDefinition is TestTypeDefinition)
							&& !(typeDefinition is EnumerationIndicatorTypeDefinition)).ToList();
				}
			}

			DataTypes.AddRange(typeDefinitions);

			if (selectedType != null)
			{
				SelectedDataType = DataTypes.FirstOrDefault(type => type.Equals(selectedType));
			}

			// Only one simple property may use an enumeration indicator type. If another property
			// already holds one and this property does not, the first indicator entry is dropped
			// from DataTypes.
			if (ModelDefinition != null && ModelDefinition.Properties.IsNotEmpty())
			{
				if (ModelDefinition.Properties.SimpleProperties.Any(property => property.DataType is EnumerationIndicatorTypeDefinition))
				{
					if(!(Property is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty && simpleEntityDefinitionProperty.DataType is EnumerationIndicatorTypeDefinition))
					{
						var existingIndicator = DataTypes.OfType<EnumerationIndicatorTypeDefinition>().FirstOrDefault();
						if (existingIndicator != null)
						{
							DataTypes.Remove(existingIndicator);
						}
					}
				}
			}

			// Runs last, so the entity, its descendants and its extensions are never offered as
			// data types.
			RemoveExtensionTypeIndicatorTypeDefinitionAdapters();
		}

		protected override void PerformCommitChanges()
		{
			if (!(ModelDefinition is EnumerationEntityDefinition))
			{
				// Two separate clones are used: the first stays untouched to supply the old
				// property, and the second is amended to supply the new one. The old property is
				// looked up by the current Property.Name and the new one by the edited Name, so a
				// rename still matches both.
				var originalDefinition = (IEntityDefinition) _modelDefinitionClone.Clone();
				var oldProperty = Property == null ? null : originalDefinition.Properties.FirstOrDefault(o => o.Name == Property.Name);

				var entityDefinition = (IEntityDefinition) _modelDefinitionClone.Clone();
				AmendModelDefinition(entityDefinition);
				var newProperty = entityDefinition.Properties.FirstOrDefault(o => o.Name == Name);

				ApplyChanges(newProperty, oldProperty);
			}
			else
			{
				// Enumeration definitions skip the destructive change test and apply the edit
				// directly.
				PerformChanges();
			}
		}

		private void RemoveExtensionTypeIndicatorTypeDefinitionAdapters()
		{
			if (ModelDefinition != null)
			{
				// remove the Indicator of the Entity itself
				var typeIndicatorAdapter = DataTypes.OfType<EntityTypeDefinitionAdapter>().FirstOrDefault(indicator => indicator.ModelDefinition.Equals(ModelDefinition));

				if (typeIndicatorAdapter != null)
				{
					DataTypes.Remove(typeIndicatorAdapter);
				}

				var entities = EntityDefinitionService.Current.FindDescendants(ModelDefinition, OperatingContext, true).ToList();
				entities.AddRange(EntityDefinitionService.Current.FindAllExtensions(ModelDefinition, OperatingContext, true));

				// when the Entity has Extensions or Children, remove their Indicators
				foreach (var entity in entities)
				{
					// Matching is by the adapter's ModelDefinition, so each descendant or
					// extension loses its own type adapter.
					typeIndicatorAdapter = DataTypes.OfType<EntityTypeDefinitionAdapter>().FirstOrDefault(indicator => indicator.ModelDefinition.Equals(entity));
					DataTypes.Remove(typeIndicatorAdapter);
				}
			}
		}

		/// <summary>
		/// Writes the editor's fields into the given definition and returns the resulting property,
		/// or null when the definition is null.
		/// </summary>
		private EntityDefinitionProperty AmendModelDefinition(IEntityDefinition modelDefinition)
		{
			if (modelDefinition != null)
			{
				// A null Property, or no property with the pre-edit name, means a new property is
				// added with a fresh id.
				var existingProperty = Property == null ? null : modelDefinition.Properties.FirstOrDefault(p => p.Name == Property.Name);
				if (existingProperty == null)
				{
					existingProperty = !IsRelationship
						? modelDefinition.Properties.AddSimpleProperty(Name, GuidIdentifier.NewGuid, EffectiveDataType, !IsRequired)
						: modelDefinition.Properties.AddChildEntityProperty(Name, GuidIdentifier.NewGuid, ChildEntityDefinition, IsList);

					// Every existing data entry gets a value for the new property, keyed by its
					// id, so entries keep one value per property.
					foreach (var dataEntry in modelDefinition.DataEntries)
					{
						var dataValue = new DataValue(existingProperty.Id);

						// sets a default value in the case of a Currency
						if (existingProperty is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty && simpleEntityDefinitionProperty.DataType is CurrencyTypeDefinition)
						{
							// ReSharper disable PossibleNullReferenceException
							dataValue.CurrencyId = TypeDefinitionService.Current.GetDefaultCurrencyCodeId();
						}

						dataEntry.DataValues.Add(dataValue);
					}
				}
				else
				{
					// The Name is overwritten here, so the lookup by the old name above must
					// happen before this assignment.
					existingProperty.Name = Name;
					if (!IsRelationship)
					{
						existingProperty.IsOptional = !IsRequired;
						if (existingProperty is SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
						{
							existingProperty = simpleEntityDefinitionProperty;
							if (!simpleEntityDefinitionProperty.DataType.Equals(EffectiveDataType))
							{
								simpleEntityDefinitionProperty.DataType = EffectiveDataType;
							}
						}
						else
						{
							// A child entity property turned simple is replaced, and the
							// replacement reuses the old Id so data values keyed by that id still
							// match.
							modelDefinition.Properties.RemoveManagedProperty(existingProperty);
							existingProperty = modelDefinition.Properties.AddSimpleProperty(Name, existingProperty.Id, EffectiveDataType, !IsRequired);
						}
					}
					else
					{
						if (existingProperty is ChildEntityDefinitionProperty existingChildEntityDefinitionProperty)
						{
							existingChildEntityDefinitionProperty.ChildEntityDefinition = ChildEntityDefinition;
							existingChildEntityDefinitionProperty.IsList = IsList;
							existingProperty = existingChildEntityDefinitionProperty;
						}
						else
						{
							// A simple property turned into a relationship is rebuilt the same
							// way, again keeping the original Id.
							modelDefinition.Properties.RemoveManagedProperty(existingProperty);
							existingProperty = modelDefinition.Properties.AddChildEntityProperty(Name, existingProperty.Id, ChildEntityDefinition, IsList);
						}
					}
				}

				return existingProperty;
			}

			return null;
		}

		private void ApplyChanges(EntityDefinitionProperty newProperty, EntityDefinitionProperty oldProperty)
		{
			// The test compares the live definition with the amended clone. Only changes with a
			// non-empty description are shown; if there are any, the dialog decides later through
			// OnMessageDismissed.
			_changes = DestructiveChangeHandler.TestChanges(ModelDefinition, SourceEditor.ModelDefinitionsWithPendingChanges, newProperty, oldProperty);

			if (_changes.Any(change => change.Description.IsNotEmpty()))
			{
				var descriptions = _changes.Where(change => change.Description.IsNotEmpty()).Select(change => change.Description).ToList();
				ConfirmationDialogService.Current.Show(ConfirmationType.ConfirmDiscardCancel, "Do you want to update the property and related data?", descriptions, OnMessageDismissed, false);
			}
			else
			{
				PerformChanges();
			}
		}

		private void PerformChanges()
		{
			using (WaitCursor.StartWait())
			{
				// The old property is cloned before the live definition is amended, so the event
				// and the destructive change handler still see its previous state.
				EntityDefinitionProperty oldProperty = null;
				if (Property != null)
				{
					oldProperty = Property.Clone();
				}

				// This time the live ModelDefinition itself is amended, not a clone.
				var newProperty = AmendModelDefinition(ModelDefinition);

				DestructiveChangeHandler.ApplyDestructiveChanges(_changes, ModelDefinition, SourceEditor.ModelDefinitionsWithPendingChanges, oldProperty, newProperty);

				// A null Property means the editor was creating a property, so an Add event is
				// published with no old value.
				if (oldProperty == null)
				{
					CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData>.PublishEvent(new PropertyUpdatedEventData(ModelDefinition.Id, null, newProperty, PropertyChangeType.Add));
				}
				else
				{
					CompositeEventBase<PropertyUpdatedEvent, PropertyUpdatedEventData>.PublishEvent(new PropertyUpdatedEventData(ModelDefinition.Id, oldProperty, newProperty, PropertyChangeType.Edit));
				}

				var eventArgs = new DataEditorEventArgs(this);
				OnChangesCommitted(eventArgs);

				// The editor closes only if CloseCommand allows it.
				if (CloseCommand.CanExecute())
				{
					CloseCommand.Execute();
				}
			}
		}

		private void OnMessageDismissed(ConfirmationResult result)
		{
			// Confirm applies the changes and Discard closes without applying them; any other
			// result does nothing.
			switch (result.ConfirmationResultType)
			{
				case ConfirmationResultType.Confirm:
					PerformChanges();
					break;
				case ConfirmationResultType.Discard:
					if (CloseCommand.CanExecute())
					{
						CloseCommand.Execute();
					}
					break;
			}
		}
	}
}
