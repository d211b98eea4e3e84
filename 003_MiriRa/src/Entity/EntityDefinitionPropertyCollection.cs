using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
	/// <summary>
	/// Represents a collection of properties for an entity definition.
	/// </summary>
	public class EntityDefinitionPropertyCollection : IEnumerable<EntityDefinitionProperty>, INotifyCollectionChanged
	{
		private readonly IList<EntityDefinitionProperty> _properties;
		private readonly IEntityDefinition _ownerEntityDefinition;
		private bool _isImmutable;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is immutable.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is immutable; otherwise, <c>false</c>.
		/// </value>
		public bool IsImmutable
		{
			get => _isImmutable;
			set
			{
				// The flag is stored before it is pushed down, so each property sees the new
				// value. Only properties present now are updated. A property added later, such as
				// through AddManagedProperty, keeps its own flag.
				_isImmutable = value;

				foreach (EntityDefinitionProperty property in _properties)
				{
					// Every mutating method checks this flag through Guard.State before touching
					// the list. A rejected call therefore leaves the properties unchanged.
					property.IsImmutable = IsImmutable;
				}
			}
		}

		/// <summary>
		/// Occurs when the collection has changed in some way.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Gets the managed properties, ordered by name.
		/// </summary>
		/// <value>The managed properties.</value>
		public IEnumerable<EntityDefinitionProperty> ManagedProperties => _properties.OrderBy(item => item.Name);
		/// <summary>
		/// Gets all of the data transfer properties.
		/// </summary>
		/// <value>The data transfer properties.</value>
		public IEnumerable<DataTransferEntityDefinitionProperty> DataTransferProperties => _properties.OfType<DataTransferEntityDefinitionProperty>();

		/// <summary>
		/// Gets all of the simple properties.
		/// </summary>
		/// <value>The simple properties.</value>
		public IEnumerable<SimpleEntityDefinitionProperty> SimpleProperties => _properties.OfType<SimpleEntityDefinitionProperty>().OrderBy(item => item.Name);

		/// <summary>
		/// Gets the child entity properties.
		/// </summary>
		public IEnumerable<ChildEntityDefinitionProperty> ChildEntityProperties => _properties.OfType<ChildEntityDefinitionProperty>().OrderBy(item => item.Name);

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityDefinitionPropertyCollection"/> class.
		/// </summary>
		public EntityDefinitionPropertyCollection(IEntityDefinition ownerEntityDefinition)
		{
			_ownerEntityDefinition = ownerEntityDefinition;
			_properties = new List<EntityDefinitionProperty>();
		}

		/// <summary>
		/// Gets the <see cref="EntityDefinitionProperty"/> matching the specified uniqueId.
		/// </summary>
		public EntityDefinitionProperty this[Identifier propertyId] => 
			_properties.FirstOrDefault(definitionProperty => definitionProperty.Id == propertyId);

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> object that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<EntityDefinitionProperty> GetEnumerator()
		{
			// This hands out the live list's enumerator. Adding or removing a property while a
			// caller is enumerating makes the next MoveNext throw InvalidOperationException.
			return _properties.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return _properties.GetEnumerator();
		}

		/// <summary>
		/// Creates a new <see cref="ChildEntityDefinitionProperty"/> with the specified name, child entity definition and adds it to the collection.
		/// </summary>
		/// <param name="name">
		/// The name of the property.
		/// </param>
		/// <param name="childEntityDefinition">
		/// The child entity definition.
		/// </param>
		public ChildEntityDefinitionProperty AddChildEntityProperty(string name, IEntityDefinition childEntityDefinition)
		{
			try
			{
				// Each call generates a fresh GuidIdentifier, so two adds with the same name
				// produce two distinct properties. Names are not checked for uniqueness.
				return AddChildEntityProperty(name, GuidIdentifier.NewGuid, childEntityDefinition, false);
			}
			catch (Exception exception)
			{
				// Every public entry point logs with its own context before rethrowing. A failure
				// in a nested overload is therefore logged once per level it passes through.
				ExceptionLogger.LogException(exception, "adding entity [{0}] as child entity property [{1}] to entity [{2}]", childEntityDefinition, name, _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="ChildEntityDefinitionProperty"/> with the specified name, child entity definition, and list setting and adds it to the collection.
		/// </summary>
		/// <param name="name">
		/// The name.
		/// </param>
		/// <param name="childEntityDefinition">
		/// The child entity definition.
		/// </param>
		/// <param name="isList">
		/// if set to <c>true</c> indicates the property is a list of entity definitions.
		/// </param>
		public ChildEntityDefinitionProperty AddChildEntityProperty(string name, IEntityDefinition childEntityDefinition, bool isList)
		{
			try
			{
				return AddChildEntityProperty(name, GuidIdentifier.NewGuid, childEntityDefinition, isList);
			}
			catch (Exception exception)
			{
				string message = string.Format("adding entity [{0}] as child property {1} to entity [{2}] [isList: {3}].", childEntityDefinition, name, _ownerEntityDefinition, isList);
				ExceptionLogger.LogException(exception, message);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="ChildEntityDefinitionProperty"/> with the specified name, child entity definition, and list setting and adds it to the collection.
		/// </summary>
		/// <param name="name">
		/// The name.
		/// </param>
		/// <param name="identifier">
		/// The identifier.
		/// </param>
		/// <param name="childEntityDefinition">
		/// The child entity definition.
		/// </param>
		/// <param name="isList">
		/// if set to <c>true</c> indicates the property is a list of entity definitions.
		/// </param>
		public ChildEntityDefinitionProperty AddChildEntityProperty(string name, Identifier identifier, IEntityDefinition childEntityDefinition, bool isList)
		{
			try
			{
				// The guard comes first, so an immutable owner never gets a half-built property.
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				ChildEntityDefinitionProperty property = new ChildEntityDefinitionProperty(name, identifier, _ownerEntityDefinition, childEntityDefinition) { IsList = isList };

				// The property is appended at the end, so the enumerator and
				// DataTransferProperties keep insertion order. The name-ordered views sort on each
				// read.
				_properties.Add(property);

				// The event is raised only after the list holds the property, so handlers can look
				// it up through the indexer.
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, property));

				return property;
			}
			catch (Exception exception)
			{
				string message = string.Format("adding entity [{0}] as child property {1} to entity [{2}] [isList: {3}].", childEntityDefinition, name, _ownerEntityDefinition, isList);
				ExceptionLogger.LogException(exception, message);
				throw;
			}
		}

		/// <summary>
		/// Adds the specified property to the collection.
		/// </summary>
		/// <param name="property">
		/// The property.
		/// </param>
		public void AddManagedProperty(EntityDefinitionProperty property)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");
				// The property must already belong to this collection's owner entity. The owner is
				// fixed when the property is built, so this method cannot re-parent it.
				Guard.State(!Equals(property.Owner, _ownerEntityDefinition), "Invalid owner.");

				// Any property with the same Id is dropped first, so adding twice replaces rather
				// than duplicates. Listeners still get only an Add event, with no matching Remove
				// for the replaced entry.
				_properties.RemoveWhere(entityDefinitionProperty => entityDefinitionProperty.Id == property.Id);
				_properties.Add(property);

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, property));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding property [{0}] to entity [{1}]", property, _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="SimpleEntityDefinitionProperty"/> with the specified name, data type / optional setting and adds it to the index.
		/// </summary>
		/// <param name="name">
		/// The name of the property.
		/// </param>
		/// <param name="dataType">
		/// Type of the data.
		/// </param>
		public SimpleEntityDefinitionProperty AddSimpleProperty(string name, ITypeDefinition dataType, bool isOptional)
		{
			try
			{
				return AddSimpleProperty(name, GuidIdentifier.NewGuid, dataType, isOptional);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding simple property [{0}] of type [{1}] to entity [{2}] [isOptional: [{3}]]", name, dataType, _ownerEntityDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="SimpleEntityDefinitionProperty"/> with the specified name, data type / optional and identifier setting and adds it to the index.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="identifier">The identifier.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="isOptional">if set to <c>true</c> [is optional].</param>
		public SimpleEntityDefinitionProperty AddSimpleProperty(string name, Identifier identifier, ITypeDefinition dataType, bool isOptional)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				SimpleEntityDefinitionProperty property = new SimpleEntityDefinitionProperty(name, identifier, _ownerEntityDefinition, dataType, isOptional);

				_properties.Add(property);

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, property));

				return property;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding simple property [{0}] of type [{1}] to entity [{2}] [isOptional: [{3}]]", name, dataType, _ownerEntityDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="DataTransferEntityDefinitionProperty"/> with the specified name, contract name, contract type, data type, optional and number setting and adds it to the index.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="contractName">Name of the contract.</param>
		/// <param name="contractType">Type of the contract.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="isOptional">if set to <c>true</c> [is optional].</param>
		/// <param name="number">The number.</param>
		public DataTransferEntityDefinitionProperty AddDataTransferProperty(string name, string contractName, string contractType, ITypeDefinition dataType, bool isOptional, int number = 0)
		{
			try
			{
				// The overloads without isPinned pass false, and number defaults to 0 when it is
				// omitted.
				return AddDataTransferProperty(name, contractName, contractType, GuidIdentifier.NewGuid, dataType, isOptional, number, false);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding data transfer property [{0}] of type [{1}] to entity [{2}] [isOptional: [{3}]]", name, dataType, _ownerEntityDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="DataTransferEntityDefinitionProperty"/> with the specified name, contract name, contract type, data type, optional and number setting and adds it to the index.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="contractName">Name of the contract.</param>
		/// <param name="contractType">Type of the contract.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="isOptional">if set to <c>true</c> [is optional].</param>
		/// <param name="number">The number.</param>
		public DataTransferEntityDefinitionProperty AddDataTransferProperty(string name, string contractName, string contractType, ITypeDefinition dataType, bool isOptional, bool isPinned, int number = 0)
		{
			try
			{
				return AddDataTransferProperty(name, contractName, contractType, GuidIdentifier.NewGuid, dataType, isOptional, number, isPinned);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding data transfer property [{0}] of type [{1}] to entity [{2}] [isOptional: [{3}]]", name, dataType, _ownerEntityDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="DataTransferEntityDefinitionProperty"/> with the specified name, contract name, contract type, data type, optional and number setting and adds it to the index.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="contractName">Name of the contract.</param>
		/// <param name="contractType">Type of the contract.</param>
		/// <param name="identifier">The identifier.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="isOptional">if set to <c>true</c> [is optional].</param>
		/// <param name="number">The number.</param>
		public DataTransferEntityDefinitionProperty AddDataTransferProperty(string name, string contractName, string contractType, Identifier identifier, ITypeDefinition dataType, bool isOptional, int number)
		{
			try
			{
				return AddDataTransferProperty(name, contractName, contractType, identifier, dataType, isOptional, number, false);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding data transfer property [{0}] of type [{1}] to entity [{2}] [isOptional: [{3}]]", name, dataType, _ownerEntityDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Creates a new <see cref="DataTransferEntityDefinitionProperty"/> with the specified name, contract name, contract type, data type, optional and number setting and adds it to the index.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="contractName">Name of the contract.</param>
		/// <param name="contractType">Type of the contract.</param>
		/// <param name="identifier">The identifier.</param>
		/// <param name="dataType">Type of the data.</param>
		/// <param name="isOptional">if set to <c>true</c> [is optional].</param>
		/// <param name="number">The number.</param>
		public DataTransferEntityDefinitionProperty AddDataTransferProperty(string name, string contractName, string contractType, Identifier identifier, ITypeDefinition dataType, bool isOptional, int number, bool isPinned)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				DataTransferEntityDefinitionProperty property = new DataTransferEntityDefinitionProperty(
					name,
					identifier,
					_ownerEntityDefinition,
					dataType,
					isOptional,
					number,
					isPinned)
				{
					ContractName = contractName,
					ContractType = contractType
				};

				_properties.Add(property);

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, property));

				return property;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "adding data transfer property [{0}] of type [{1}] to entity [{2}] [isOptional: [{3}]]", name, dataType, _ownerEntityDefinition, isOptional);
				throw;
			}
		}

		/// <summary>
		/// Clears inherited properties.
		/// </summary>
		public void RemoveInheritedProperties()
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				// The removed items are captured before the list is changed, so the event can
				// report exactly what left. The predicate must match the one passed to RemoveWhere
				// below, or the event and the list will disagree.
				List<EntityDefinitionProperty> inheritedProperties = _properties.Where(property => property.IsInherited && !IsProjectedProperty(property)).ToList();

				_properties.RemoveWhere(property => property.IsInherited && !IsProjectedProperty(property));
				// The event is raised even when nothing matched. In that case it carries an empty
				// list.
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, inheritedProperties));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing inherited properties from entity [{0}]", _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Clears only acquired properties.
		/// </summary>
		public void RemoveAcquiredProperties()
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				// A non-null SourceProperty is what marks a property as acquired. Inheritance and
				// merge flags play no part here.
				List<EntityDefinitionProperty> removedProperties = _properties.Where(property => property.SourceProperty != null).ToList();

				_properties.RemoveWhere(property => property.SourceProperty != null);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedProperties));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing acquired properties from entity [{0}]", _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Removes the inherited property with the specified ID.
		/// </summary>
		/// <param name="propertyId">
		/// The ID of the property to clear.
		/// </param>
		public void RemoveInheritedProperty(Identifier propertyId)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				// Only an inherited, non-projected property with this Id is removed. If the Id
				// names a local or projected property, nothing changes, and an empty Remove event
				// is still raised.
				List<EntityDefinitionProperty> removedProperties = _properties.Where(property => property.Id == propertyId && property.IsInherited && !IsProjectedProperty(property)).ToList();

				_properties.RemoveWhere(property => property.Id == propertyId && property.IsInherited && !IsProjectedProperty(property));
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedProperties));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing inherited property [{0}] from entity [{1}]", propertyId, _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Removes all managed properties.
		/// </summary>
		public void RemoveManagedProperties()
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				// The copy is taken before Clear, because after it the list would be empty. It
				// also removes inherited and merged properties, unlike the single-item removals.
				List<EntityDefinitionProperty> removedProperties = _properties.ToList();

				_properties.Clear();

				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedProperties));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing all properties from entity [{0}]", _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Removes any inherited or local properties matching the specified predicate.
		/// </summary>
		/// <param name="predicate">The predicate.</param>
		public void RemovePropertiesWhere(Func<EntityDefinitionProperty, bool> predicate)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				// The predicate runs twice, once for the snapshot and once for the removal. It
				// should return the same answer for the same property each time.
				List<EntityDefinitionProperty> removedProperties = _properties.Where(predicate).ToList();

				_properties.RemoveWhere(predicate);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedProperties));
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing properties matching the specified criteria from entity [{0}]", _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Removes the managed property with the specified ID.
		/// </summary>
		/// <param name="propertyId">
		/// The ID of the property to remove.
		/// </param>
		public void RemoveManagedProperty(Identifier propertyId)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");

				// The indexer returns null for an unknown Id. The overload below then rejects it
				// through its null-argument guard.
				EntityDefinitionProperty property = this[propertyId];

				RemoveManagedProperty(property);
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing property [{0}] from entity [{1}]", propertyId, _ownerEntityDefinition);
				throw;
			}
		}
		
		/// <summary>
		/// Removes the managed property specified.
		/// </summary>
		/// <param name="propertyToRemove">
		/// The property to remove.
		/// </param>
		public void RemoveManagedProperty(EntityDefinitionProperty propertyToRemove)
		{
			try
			{
				Guard.State(IsImmutable, "Cannot modify an immutable entity.");
				Guard.NullArgument(propertyToRemove);

				// A merged property can only be removed once it is overridden. Otherwise this
				// throws NotSupportedException, which is logged and rethrown like any other
				// failure.
				if (!propertyToRemove.IsOverridden && propertyToRemove.IsMerged)
				{
					throw new NotSupportedException("Cannot remove a merged property from an extended entity.");
				}

				// Inherited properties are left in place here without an error or an event. Use
				// RemoveInheritedProperty or RemoveInheritedProperties to drop them.
				if (!propertyToRemove.IsInherited)
				{
					_properties.Remove(propertyToRemove);
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { propertyToRemove }));
				}
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "removing property [{0}] from entity [{1}]", propertyToRemove, _ownerEntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Ensures that the property matching the specified identifier has been removed.
		/// </summary>
		/// <param name="propertyId">The ID of the property to clear.</param>
		internal void ClearManagedProperty(Identifier propertyId)
		{
			// Unlike RemoveManagedProperty, this skips the merged and inherited checks and
			// tolerates an unknown Id. When nothing is found, no event is raised and nothing is
			// logged.
			Guard.State(IsImmutable, "Cannot modify an immutable entity.");
			
			EntityDefinitionProperty property = this[propertyId];

			if (property != null)
			{
				_properties.Remove(property);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { property }));
			}
		}

		/// <summary>
		/// Raises the <see cref="CollectionChanged"/> event with the provided arguments.
		/// </summary>
		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
		{
			// Handlers run synchronously on the calling thread. An exception from a handler
			// propagates into the catch of the mutating method after the list has already changed.
			CollectionChanged?.Invoke(this, eventArgs);
		}

		/// <summary>
		/// A property counts as projected only when it is merged, the owner is an extended entity,
		/// and it was merged from the same definition the owner was merged from. Inherited removals
		/// skip projected properties, so the extended entity keeps the members it took from its
		/// merge source.
		/// </summary>
		private bool IsProjectedProperty(EntityDefinitionProperty o)
		{
			return o.IsMerged && _ownerEntityDefinition is IExtendedEntityDefinition && ((IExtendedEntityDefinition) _ownerEntityDefinition)
				.MergedFrom.Id == o.MergedFrom.Id;
		}
	}
}
