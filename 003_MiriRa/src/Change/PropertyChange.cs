using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// A change of a single property, holding its attribute changes.
	/// </summary>
	public class PropertyChange : ChangeContainer
	{
		#region Properties

		/// <summary>
		/// Gets all attribute changes of this property change.
		/// </summary>
		public IEnumerable<AttributeChange> AttributeChanges
		{
			// Only items of type AttributeChange are returned; other item kinds in the container
			// are ignored.
			get { return ChangeItems.OfType<AttributeChange>(); }
		}

		#endregion Properties

		#region Constructors

		public PropertyChange(Identifier propertyId, ChangeType changeType)
			: base(propertyId, changeType)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the attribute change of the given type or null.
		/// </summary>
		public AttributeChange GetAttributeChange(AttributeChangeIdType attributeChangeIdType)
		{
			try
			{
				// Attribute changes are matched by comparing their id value with the enum member's
				// name, so an attribute change must be created with the id string equal to that
				// name; with duplicates the first one added wins, and null means none exists.
				return AttributeChanges.FirstOrDefault(attributeChange =>
					attributeChange.Id.Value == attributeChangeIdType.ToString());
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "getting the [{0}] attribute change for property change [{1}]",
					attributeChangeIdType, Id);
				throw;
			}
		}

		/// <summary>
		/// Adds an attribute change.
		/// </summary>
		public void AddAttributeChange(AttributeChange attributeChange)
		{
			try
			{
				// The attribute change is stored in the base container's shared item list.
				AddChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				// If attributeChange is null, reading its Id while logging throws again and hides
				// the original exception.
				ExceptionLogger.LogException(o, "adding attribute change [{0}] for property change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes an attribute change.
		/// </summary>
		public void RemoveAttributeChange(AttributeChange attributeChange)
		{
			try
			{
				RemoveChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing attribute change [{0}] from property change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		#endregion Methods
	}
}
