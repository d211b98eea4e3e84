using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// A change of a service parameter, holding its attribute changes.
	/// </summary>
	public class ServiceParameterChange : ChangeContainer
	{
		#region Properties

		/// <summary>
		/// Gets all attribute changes of this service parameter change.
		/// </summary>
		public IEnumerable<ServiceParameterAttributeChange> AttributeChanges
		{
			// Only ServiceParameterAttributeChange items are returned; other kinds in the
			// container are ignored.
			get { return ChangeItems.OfType<ServiceParameterAttributeChange>(); }
		}

		#endregion Properties

		#region Constructors

		public ServiceParameterChange(Identifier parameterId, ChangeType changeType)
			: base(parameterId, changeType)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the attribute change of the given type or null.
		/// </summary>
		public ServiceParameterAttributeChange GetAttributeChange(ServiceParameterAttributeChangeIdType attributeChangeIdType)
		{
			try
			{
				// Matching relies on the attribute change id equal to the enum member's name; the
				// first match wins and null means none exists.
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
		public void AddAttributeChange(ServiceParameterAttributeChange attributeChange)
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
				ExceptionLogger.LogException(o, "adding attribute change [{0}] for service parameter change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes an attribute change.
		/// </summary>
		public void RemoveAttributeChange(ServiceParameterAttributeChange attributeChange)
		{
			try
			{
				RemoveChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing attribute change [{0}] from service parameter change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		#endregion Methods
	}
}
