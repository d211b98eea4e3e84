using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;

namespace MiriRa.Change
{
	/// <summary>
	/// A change of a service reference, holding its security and address changes.
	/// </summary>
	public class ServiceReferenceChange : ModelChange
	{
		#region Properties

		/// <summary>
		/// Gets all security changes of this service reference change.
		/// </summary>
		public IEnumerable<ServiceSecurityChange> SecurityChanges
		{
			// Security and address changes share one ChangeItems list; each property filters it by
			// type so the two kinds never mix.
			get { return ChangeItems.OfType<ServiceSecurityChange>(); }
		}

		/// <summary>
		/// Gets all address changes of this service reference change.
		/// </summary>
		public IEnumerable<ServiceAddressChange> AddressChanges
		{
			get { return ChangeItems.OfType<ServiceAddressChange>(); }
		}

		#endregion Properties

		#region Constructors

		public ServiceReferenceChange(Identifier modelId, ChangeType changeType)
			: base(modelId, changeType)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Gets the security changes which are deletions.
		/// </summary>
		public IEnumerable<ServiceSecurityChange> GetSecurityDeleteChanges()
		{
			try
			{
				// Deferred query: only the query is built inside the try, so errors that occur
				// while the caller enumerates are not logged here.
				return SecurityChanges.Where(securityChange => securityChange.ChangeType == ChangeType.Delete);
			}
			catch (Exception o)
			{
				// The message passes AttributeChangeIdType.Name though the filter uses only the
				// change type.
				ExceptionLogger.LogException(o, "getting delete security changes containing [{0}] updates for service reference change [{1}]",
					AttributeChangeIdType.Name, Id);
				throw;
			}
		}

		/// <summary>
		/// Adds a security change.
		/// </summary>
		public void AddSecurityChange(ServiceSecurityChange securityChange)
		{
			try
			{
				// The change is stored in the base container's shared item list next to the
				// address changes.
				AddChangeItem(securityChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "adding security change [{0}] for service reference change [{1}]", securityChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes a security change.
		/// </summary>
		public void RemoveSecurityChange(ServiceSecurityChange securityChange)
		{
			try
			{
				RemoveChangeItem(securityChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing security change [{0}] from service reference change [{1}]", securityChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Gets the address changes which are deletions.
		/// </summary>
		public IEnumerable<ServiceAddressChange> GetAddressDeleteChanges()
		{
			try
			{
				// Keeps only address changes whose own change type is Delete; the query is
				// deferred like the security one.
				return AddressChanges.Where(addressChange => addressChange.ChangeType == ChangeType.Delete);
			}
			catch (Exception o)
			{
				// As above, the logged attribute type plays no part in the filter.
				ExceptionLogger.LogException(o, "getting delete address changes containing [{0}] updates for service reference change [{1}]",
					AttributeChangeIdType.Name, Id);
				throw;
			}
		}

		/// <summary>
		/// Adds an address change.
		/// </summary>
		public void AddAddressChange(ServiceAddressChange addressChange)
		{
			try
			{
				// The change is stored in the base container's shared item list next to the
				// security changes.
				AddChangeItem(addressChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "adding address change [{0}] for service reference change [{1}]", addressChange.Id, Id);
				throw;
			}
		}

		/// <summary>
		/// Removes an address change.
		/// </summary>
		public void RemoveAddressChange(ServiceAddressChange addressChange)
		{
			try
			{
				RemoveChangeItem(addressChange);
			}
			catch (Exception o)
			{
				ExceptionLogger.LogException(o, "removing address change [{0}] from service reference change [{1}]", addressChange.Id, Id);
				throw;
			}
		}

		#endregion Methods
	}
}
