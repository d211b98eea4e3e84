/*
 * Links a web service process definition to one address of its service reference by holding only
 * the address identifier. It resolves the address object on demand. Each read of ServiceAddress
 * looks the id up in Owner.ServiceReference.ServiceAddresses, so changing either the id or the
 * owner changes the result. That is why both setters also raise a change notification for
 * ServiceAddress. Equality and hashing depend only on the identifier and never on the owner.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using Renravel.Common.Attribute;
using PropertyChanged;

namespace MiriRa.WebService
{
	public class ServiceAddressProcessReference : IServiceAddressProcessReference, INotifyPropertyChanged
	{
		#region Event/Delegate Declarations

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Constructors and Destructors

		public ServiceAddressProcessReference(IWebServiceProcessDefinition owner)
		{
			Owner = owner;
		}

		public ServiceAddressProcessReference(Identifier serviceAddressId, IWebServiceProcessDefinition owner) : this(owner)
		{
			ServiceAddressId = serviceAddressId;
		}

		#endregion

		#region Properties

		public Identifier ServiceAddressId
		{
			get { return serviceAddressId; }
			set
			{
				if(serviceAddressId == value)
				{
					return;
				}

				serviceAddressId = value;

				// ServiceAddress is derived from the id, so listeners bound to it must refresh as
				// well.
				OnPropertyChanged(new PropertyChangedEventArgs("ServiceAddress"));
				OnPropertyChanged(new PropertyChangedEventArgs("ServiceAddressId"));
			}
		}

		public IServiceAddress ServiceAddress
		{
			// SingleOrDefault yields null when no address has this id and throws if more than one
			// does.
			get { return ServiceAddressId == null ? null : Owner.ServiceReference.ServiceAddresses.SingleOrDefault(o => o.Id == ServiceAddressId); }
			set
			{
				// Compares against the currently resolved address, so assigning the address
				// already referenced raises nothing.
				if(Equals(ServiceAddress, value))
				{
					return;
				}

				if(value == null)
				{
					ServiceAddressId = null;
				}
				else
				{
					ServiceAddressId = value.Id;
				}

				OnPropertyChanged(new PropertyChangedEventArgs("ServiceAddress"));
			}
		}

		public IWebServiceProcessDefinition Owner
		{
			get { return owner; }
			set
			{
				if(Equals(owner, value))
				{
					return;
				}

				owner = value;

				// The address is resolved through the owner's service reference, so a new owner
				// may resolve the same id to a different address or to none.
				OnPropertyChanged(new PropertyChangedEventArgs("ServiceAddress"));
				OnPropertyChanged(new PropertyChangedEventArgs("Owner"));
			}
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// Based on the service address id, as equality is; returns zero when no id is set.
		/// </summary>
		public override int GetHashCode()
		{
			return ServiceAddressId != null ? ServiceAddressId.GetHashCode() * 397 : 0;
		}

		public override string ToString()
		{
			return ServiceAddress.Name;
		}

		public IServiceAddressProcessReference CopyTo(IWebServiceProcessDefinition newOwner)
		{
			try
			{
				// The copy keeps only the id, and its address is resolved against the new owner's
				// service reference.
				return new ServiceAddressProcessReference(ServiceAddressId, newOwner);
			}
			catch(Exception ex)
			{
				ExceptionLogger.LogException(ex, "copying service address process reference [{0}] from [{1}]", this, Owner);
				throw;
			}
		}

		public bool Equals(IIdentifierProvider other)
		{
			// Lets a reference be compared directly with an address, or any identifier provider,
			// by matching its id.
			return other != null && Equals(ServiceAddressId, other.Id);
		}

		public bool Equals(IServiceAddressProcessReference other)
		{
			if(other == null)
			{
				return false;
			}

			if(ReferenceEquals(this, other))
			{
				return true;
			}

			return Equals(ServiceAddressId, other.ServiceAddressId);
		}

		public bool Equals(ServiceAddressProcessReference other)
		{
			return Equals((IServiceAddressProcessReference)other);
		}

		public override bool Equals(object other)
		{
			if(other == null)
			{
				return false;
			}

			if(ReferenceEquals(this, other))
			{
				return true;
			}

			// Requires the exact runtime type, so a subclass instance never equals a base instance
			// here, even with the same id.
			if(other.GetType() != GetType())
			{
				return false;
			}

			return Equals((ServiceAddressProcessReference)other);
		}

		#endregion

		#region Fields

		private IWebServiceProcessDefinition owner;
		private Identifier serviceAddressId;

		#endregion

		#region Methods

		[NotifyPropertyChangedInvocator]
		[SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Event notifications")]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			// CompareExchange with null arguments reads one atomic snapshot of the handler list. A
			// handler removed on another thread between the check and the call therefore cannot
			// leave a null delegate to invoke.
			PropertyChangedEventHandler handler = Interlocked.CompareExchange(ref PropertyChanged, null, null);

			if(handler != null)
			{
				handler(this, eventArgs);
			}
		}

		#endregion
	}
}
