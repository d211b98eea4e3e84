namespace MiriRa.WebService
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Renravel.Common;

    /// <summary>
    /// A collection of service addresses.
    /// </summary>
    public class ServiceAddressCollection : IServiceAddressCollection
    {
        /// <summary>
        /// The Service Address list.
        /// </summary>
        private readonly IList<IServiceAddress> _serviceAddresses;

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceAddressCollection"/> class.
        /// </summary>
        public ServiceAddressCollection()
        {
            _serviceAddresses = new List<IServiceAddress>();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
        /// <filterpriority>1</filterpriority>
        public IEnumerator<IServiceAddress> GetEnumerator()
        {
            return _serviceAddresses.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds the specified service address.
        /// </summary>
        /// <param name="serviceAddress">The service address.</param>
        public void Add(IServiceAddress serviceAddress)
        {
            try
            {
                // Any equal entry is removed before the add, so the same address is never held
                // twice. A removed entry is reported with a Remove event before the Add.
                var replacedServiceAddresses = _serviceAddresses.Where(currentServiceAddress => Equals(currentServiceAddress, serviceAddress)).ToList();
                _serviceAddresses.RemoveWhere(currentServiceAddress => Equals(currentServiceAddress, serviceAddress));
                if (replacedServiceAddresses.Any())
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, replacedServiceAddresses));
                }
                
                _serviceAddresses.Add(serviceAddress);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, serviceAddress));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding ServiceAddress[{0}]", serviceAddress);
                throw;
            }
        }

        /// <summary>
        /// Adds the range of resource collection.
        /// </summary>
        /// <param name="serviceAddresses">The service addresses.</param>
        public void AddRange(IEnumerable<IServiceAddress> serviceAddresses)
        {
            try
            {
                // Unlike Add, duplicates are not removed here. The sequence is enumerated once and
                // the event reports the added items as a list of items.
                var addedServiceAddresses = serviceAddresses.ToList();
                _serviceAddresses.AddRange(addedServiceAddresses);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedServiceAddresses));
            }     
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding ServiceAddresses");
                throw;
            }
        }

        /// <summary>
        /// Removes the specified service address.
        /// </summary>
        /// <param name="serviceAddress">The service address.</param>
        public void Remove(IServiceAddress serviceAddress)
        {
            try
            {
                // The Remove event is raised even when the item was not present.
                _serviceAddresses.Remove(serviceAddress);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, serviceAddress));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing ServiceAddress[{0}]", serviceAddress);
                throw;
            }
        }

        /// <summary>
        /// Removes all.
        /// </summary>
        public void RemoveAll()
        {
            try
            {
                // An empty collection raises no event.
                if (_serviceAddresses.Any())
                {
                    // The items are copied before Clear so the event can still report what was
                    // removed.
                    var oldServiceAddresses = _serviceAddresses.ToList();
                    _serviceAddresses.Clear();
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldServiceAddresses));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "clearing ServiceAddresses");
                throw;
            }
        }

        public bool Exists(Predicate<IServiceAddress> match)
        {
            try
            {
                // The predicate runs on a snapshot, so it can modify the collection without
                // breaking enumeration.
                return _serviceAddresses.ToList().Exists(match);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding the service address");
                throw;
            }
        }

        /// <summary>
        /// Fires the OnCollectionChanged event so can be bubbled up to subscribers.
        /// </summary>
        /// <param name="eventArgs">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // The handler is copied to a local first so a concurrent unsubscribe cannot cause a
            // null call.
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, eventArgs);
        }
    }
}
