using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.WebService;

namespace MiriRa.Change
{
	/// <summary>
	/// A change of a service address, holding its attribute changes.
	/// </summary>
	public class ServiceAddressChange : ChangeContainer
	{
		#region Properties

		/// <summary>
		/// Gets or sets the modified service address.
		/// </summary>
		/// <summary>
		/// A change of a service address; the change is keyed by the address's id.
		/// </summary>
		public ServiceAddressChange(IServiceAddress serviceAddress, ChangeType changeType)
			: base(serviceAddress.Id, changeType)
		{
		}

		public IServiceAddress ModifiedServiceAddress { get; set; }

		/// <summary>
		/// Gets all attribute changes of this service address change.
		/// </summary>
		public IEnumerable<ServiceAddressAttributeChange> AttributeChanges
		{
			// Only ServiceAddressAttributeChange items are returned; other kinds in the container
			// are ignored.
			get { return ChangeItems.OfType<ServiceAddressAttributeChange>(); }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Gets the attribute change of the given type or null.
		/// </summary>
		public ServiceAddressAttributeChange GetAttributeChange(ServiceAddressAttributeChangeIdType attributeChangeIdType)
		{
			try
			{
				// Convert.ToString on an enum yields the member name, so attribute change ids must
				// equal that name; the first match wins and null means none.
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
		public void AddAttributeChange(ServiceAddressAttributeChange attributeChange)
		{
			try
			{
				// The change is stored in the base container's shared item list; this class
				// declares no constructor of its own.
				AddChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				// A null argument makes Id throw again while logging, which replaces the original
				// exception.
				ExceptionLogger.LogException(o, "adding attribute change [{0}] for service address change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes an attribute change.
		/// </summary>
		public void RemoveAttributeChange(ServiceAddressAttributeChange attributeChange)
		{
			try
			{
				RemoveChangeItem(attributeChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing attribute change [{0}] from service address change [{1}]", attributeChange.Id, Id);
				throw;
			}
		}

		#endregion Methods
	}
}
