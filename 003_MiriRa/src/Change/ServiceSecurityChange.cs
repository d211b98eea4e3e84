using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// A change of a service security setting, holding its attribute changes.
	/// </summary>
	public class ServiceSecurityChange : ChangeContainer
	{
		#region Properties

		/// <summary>
		/// Gets all attribute changes of this service security change.
		/// </summary>
		public IEnumerable<ServiceSecurityAttributeChange> AttributeChanges
		{
			// Only ServiceSecurityAttributeChange items are returned; other kinds in the container
			// are ignored.
			get { return ChangeItems.OfType<ServiceSecurityAttributeChange>(); }
		}

		#endregion Properties

		#region Constructors

		public ServiceSecurityChange(Identifier identifier, ChangeType changeType)
			: base(identifier, changeType)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the attribute change of the given type or null.
		/// </summary>
		public ServiceSecurityAttributeChange GetAttributeChange(ServiceSecurityAttributeChangeIdType attributeChangeIdType)
		{
			try
			{
				// Ids must equal the enum member's name; the first match wins and null means no
				// such attribute change.
				return AttributeChanges.FirstOrDefault(attributeChange =>
					attributeChange.Id.Value == Convert.ToString(attributeChangeIdType));
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "getting the [{0}] attribute change", attributeChangeIdType);
				throw;
			}
		}

		/// <summary>
		/// Adds an attribute change.
		/// </summary>
		public void AddAttributeChange(ServiceSecurityAttributeChange attributeChange)
		{
			try
			{
				// The change is stored in the base container's shared item list.
				AddChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				// A null argument makes Id throw again while logging, which replaces the original
				// exception.
				ExceptionLogger.LogException(o, "adding attribute change [{0}] for service security change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes an attribute change.
		/// </summary>
		public void RemoveAttributeChange(ServiceSecurityAttributeChange attributeChange)
		{
			try
			{
				RemoveChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing attribute change [{0}] from service security change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		#endregion Methods
	}
}
