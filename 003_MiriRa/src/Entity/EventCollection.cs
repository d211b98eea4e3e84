/*
 * Keeps an entity definition's ordered list of EventDefinition items and reports every change to
 * listeners through CollectionChanged. Each mutator (indexer setter, Add, Insert, RemoveAt, both
 * RemoveEvent overloads, RemoveAllEvents) first calls Guard.State with IsImmutable, changes the
 * list, then calls OnCollectionChanged, so handlers always see the list already updated. Most
 * methods wrap their work in a try/catch that logs context through ExceptionLogger and rethrows.
 * Lookup by Identifier is a linear scan.
 */
namespace MiriRa.Entity {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Renravel.Common;
    using MiriRa.Process;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;

    /// <summary>
    /// Offers list-like members without implementing IList, so callers reach Add, Insert and the
    /// rest only through this type.
    /// </summary>
    public class EventCollection : INotifyCollectionChanged, IEnumerable<EventDefinition> {

        #region Fields

        /// <summary>
        /// Assigned once in the constructor and never replaced; the only storage the collection
        /// has.
        /// </summary>
        private readonly IList<EventDefinition> events;
        /// <summary>
        /// Used only by Owner and by the log message in RemoveAllEvents.
        /// </summary>
        private readonly IEntityDefinition entityDefinition;

        #endregion

        #region Properties

        /// <summary>
        /// Publicly settable, so it can be turned on and off; each mutator reads it at the moment
        /// it is called.
        /// </summary>
        public bool IsImmutable { get; set; }

        public IEntityDefinition Owner => entityDefinition;

        public int Count => events.Count;

        /// <summary>
        /// Reflects the inner List, not IsImmutable.
        /// </summary>
        public bool IsReadOnly => events.IsReadOnly;

        #endregion

        #region Indexers

        public EventDefinition this[int index] {
            get => events[index];
            set {
                // The indexer setter raises a Replace notification carrying the old item and index.
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                // Read before the overwrite so the Replace args can carry it; an out-of-range
                // index throws here, before anything changes.
                EventDefinition oldEvent = events[index];

                events[index] = value;

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldEvent, index));
            }
        }

        /// <summary>
        /// Returns the earliest match compared with ==, or null when no event has the id.
        /// </summary>
        public EventDefinition this[Identifier eventDefinitionId] => events.FirstOrDefault(currentEvent => currentEvent.Id == eventDefinitionId);

        #endregion

        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Constructors and Destructors

        public EventCollection(IEntityDefinition ownerEntityDefinition) {
            events = new List<EventDefinition>();
            entityDefinition = ownerEntityDefinition;
        }

        #endregion

        #region Public Methods and Operators

        public IEnumerator<EventDefinition> GetEnumerator() => events.GetEnumerator();

        public void RemoveAllEvents() {
            try {
                Guard.State(IsImmutable, "Cannot modify an immutable entity.");

                // Copied before Clear because the Remove args must list the removed items; the
                // notification is raised even when the list was already empty.
                List<EventDefinition> removedEvents = events.ToList();

                events.Clear();

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedEvents));
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "removing all events from entity [{0}]", entityDefinition);

                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public void RemoveAt(int index) {
            try {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                // Captured before removal for the notification; a bad index throws here with the
                // list unchanged.
                EventDefinition removedEvent = events[index];

                events.RemoveAt(index);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedEvent, index));
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "removing event at index [{0}]", index);

                throw;
            }
        }

        public void Add(EventDefinition item) {
            try {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                events.Add(item);

                // This Add notification carries no index, although the new item sits at Count - 1.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "adding event [{0}]", item);

                throw;
            }
        }

        public bool Contains(EventDefinition item) {
            try {
                return events.Contains(item);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "determining whether event collection contains event [{0}]", item);

                throw;
            }
        }

        public void CopyTo(EventDefinition[] array, int arrayIndex) {
            try {
                events.CopyTo(array, arrayIndex);

                // CopyTo does not change the collection, so it raises no notification.
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "copying contents of event collection to the given array");

                throw;
            }
        }

        public void RemoveEvent(EventDefinition item) {
            try {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                // The Remove notification is raised only when the item was in the list.
                int index = events.IndexOf(item);

                // IndexOf finds only the first occurrence, so for [A, B, A] removing A deletes
                // index 0 and leaves [B, A].
                if (index >= 0) {
                    events.RemoveAt(index);

                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
                }
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "removing event [{0}]", item);

                throw;
            }
        }

        public void RemoveEvent(Identifier eventDefinitionId) {
            try {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                // A missing id yields null, which RemoveEvent(EventDefinition) then looks up in the
                // list and reports only if found.
                EventDefinition eventDefinition = this[eventDefinitionId];

                // The immutability check runs again inside this overload.
                RemoveEvent(eventDefinition);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "removing event [{0}]", eventDefinitionId);

                throw;
            }
        }

        public int IndexOf(EventDefinition item) {
            try {
                return events.IndexOf(item);
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "getting the index of event [{0}]", item);

                throw;
            }
        }

        public void Insert(int index, EventDefinition item) {
            try {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                // An index equal to Count appends; a larger one throws before any notification.
                events.Insert(index, item);

                // The Add notification carries the index so listeners can tell where the item
                // was inserted.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
            }
            catch (Exception exception) {
                ExceptionLogger.LogException(exception, "inserting event [{0}] at index [{1}]", item, index);

                throw;
            }
        }

        #endregion

        #region Methods

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Handlers run synchronously after the list has changed, so an exception from a handler
        /// reaches the mutator's catch, is logged as that operation failing, and is rethrown while
        /// the change stays in place.
        /// </summary>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs) {
            // The null-conditional call skips raising when nobody has subscribed.
            CollectionChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
