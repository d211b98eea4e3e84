using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// Base class for model changes that contain property changes.
	/// </summary>
	public abstract class PropertiesProviderModelChange : ModelChange
	{
		#region Properties

		/// <summary>
		/// Gets all property changes of this model change.
		/// </summary>
		public IEnumerable<PropertyChange> PropertyChanges
		{
			// OfType filters the shared ChangeItems list each time it is enumerated, so other
			// change item kinds held by this model change are skipped and later additions show up
			// without re-reading the property.
			get { return ChangeItems.OfType<PropertyChange>(); }
		}

		#endregion Properties

		#region Constructors

		protected PropertiesProviderModelChange(Identifier modelId, ChangeType changeType)
			: base(modelId, changeType)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the updated property changes that contain a name change.
		/// </summary>
		public IEnumerable<PropertyChange> GetPropertyNameUpdateChanges()
		{
			try
			{
				// Where is deferred, so the try block only guards building the query; an exception
				// from GetAttributeChange surfaces later when the caller enumerates and is not
				// logged here.
				return PropertyChanges.Where(propertyChange =>
					propertyChange.ChangeType == ChangeType.Update &&
					propertyChange.GetAttributeChange(AttributeChangeIdType.Name) != null);
			}
			catch (Exception o)
			{
				// The message is logged with the attribute type and model change id, then rethrown
				// unchanged with its original stack.
				ExceptionLogger.LogException(o, "getting property changes containing [{0}] updates for model change [{1}]",
					AttributeChangeIdType.Name, Id);
				throw;
			}
		}

		/// <summary>
		/// Gets the updated property changes that contain a data type change.
		/// </summary>
		public IEnumerable<PropertyChange> GetPropertyDataTypeUpdateChanges()
		{
			try
			{
				// Same deferred filter as the name query; a property counts only when its own
				// change type is Update and it holds a DataType attribute change, so added or
				// deleted properties never appear.
				return PropertyChanges.Where(propertyChange =>
					propertyChange.ChangeType == ChangeType.Update &&
					propertyChange.GetAttributeChange(AttributeChangeIdType.DataType) != null);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "getting property changes containing [{0}] updates for model change [{1}]",
					AttributeChangeIdType.DataType, Id);
				throw;
			}
		}

		/// <summary>
		/// Adds a property change.
		/// </summary>
		public void AddPropertyChange(PropertyChange propertyChange)
		{
			try
			{
				// Storage and any duplicate or null handling are left to the base container's
				// AddChangeItem.
				AddChangeItem(propertyChange);
			}
			catch (Exception o)
			{
				// A null propertyChange fails again here on propertyChange.Id while logging, so
				// that exception replaces the original one.
				ExceptionLogger.LogException(o, "adding property change [{0}] for model change [{1}]", propertyChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes a property change.
		/// </summary>
		public void RemovePropertyChange(PropertyChange propertyChange)
		{
			try
			{
				RemoveChangeItem(propertyChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing property change [{0}] from model change [{1}]", propertyChange.Id, Id);
				throw;
			}
		}

		#endregion Methods
	}
}
