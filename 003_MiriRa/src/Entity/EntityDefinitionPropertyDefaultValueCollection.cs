/*
 * Keeps the default values for entity definition properties in a private list that only this class
 * changes. Each mutating method changes the list first and then raises the matching
 * collection-changed event through OnCollectionChanged. Lookups by property go through the
 * indexer, which RemoveValue(property) reuses before delegating to the value-based overload.
 * Failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;

namespace MiriRa.Entity
{
    /// <summary>
    /// Default values kept in insertion order. Add, RemoveValue and Clear raise CollectionChanged.
    /// </summary>
    public class EntityDefinitionPropertyDefaultValueCollection : IEnumerable<EntityDefinitionPropertyDefaultValue>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private readonly IList<EntityDefinitionPropertyDefaultValue> _list;

        /// <summary>
        /// Matches by reference through the object cast, so any == overload on property types is
        /// bypassed; returns the first match, or the default value when none matches.
        /// </summary>
        public EntityDefinitionPropertyDefaultValue this[EntityDefinitionProperty property]
        {
            get { return _list.FirstOrDefault(defaultValue => (object)defaultValue.Property == property); }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public EntityDefinitionPropertyDefaultValueCollection()
        {
            _list = new List<EntityDefinitionPropertyDefaultValue>();
        }

        public IEnumerator<EntityDefinitionPropertyDefaultValue> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// No duplicate check: a second entry for the same property is kept, and the indexer then
        /// finds only the first.
        /// </summary>
        public void Add(EntityDefinitionPropertyDefaultValue defaultValue)
        {
            try
            {
                _list.Add(defaultValue);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { defaultValue }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding default value [{0}]", defaultValue);
                throw;
            }
        }

        public void Clear()
        {
            try
            {
                _list.Clear();
                // Reset carries no items, so listeners must re-read the whole collection.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "clearing default properties.");
                throw;
            }
        }

        public void RemoveValue(EntityDefinitionProperty property)
        {
            try
            {
                // A property with no entry yields a default value here, which the overload's null
                // guard then receives.
                EntityDefinitionPropertyDefaultValue defaultValue = this[property];

                RemoveValue(defaultValue);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing default value for property [{0}]", property);
                throw;
            }
        }

        public void RemoveValue(EntityDefinitionPropertyDefaultValue defaultValue)
        {
            try
            {
                Guard.NullArgument(defaultValue);

                // The result of Remove is not checked, so the Remove event is raised even when the
                // value was not in the list.
                _list.Remove(defaultValue);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new[] { defaultValue }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing default value [{0}]", defaultValue);
                throw;
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local avoids a null call if the last handler unsubscribes
            // between the check and the invocation.
            NotifyCollectionChangedEventHandler handler = CollectionChanged;

            if (handler != null)
                handler(this, eventArgs);
        }
    }
}
