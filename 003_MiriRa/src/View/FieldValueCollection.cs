/*
 * Lazily maps field names to FieldPropertyValueCollection entries and relays each entry's
 * CollectionChanged through its own CollectionChanged event, passing the entry as sender. An entry
 * is built on first read through the indexer from the first matching display field, cached, and
 * subscribed to. Enumeration yields only entries created or set so far. Clone copies the display
 * details and every cached entry into a new instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using CrossCuttingExceptionLogger = Renravel.Common.ExceptionLogger;

namespace MiriRa.View
{
    public class FieldValueCollection : IEnumerable<FieldPropertyValueCollection>, INotifyCollectionChanged
    {
        private readonly IList<ViewElementDisplayField> _displayFieldDetails;

        public FieldValueCollection(IList<ViewElementDisplayField> displayFieldDetails)
        {
            _displayFieldDetails = displayFieldDetails;
            FieldDataMapping = new Dictionary<string, FieldPropertyValueCollection>();
        }

        protected Dictionary<string, FieldPropertyValueCollection> FieldDataMapping { get; private set; }

        public virtual FieldPropertyValueCollection this[[NotNull] string fieldName]
        {
            get
            {
                Guard.NullArgument(fieldName, "fieldName");
                // A key that is present but holds null returns null here, and no new entry is
                // built for it.
                if (FieldDataMapping.ContainsKey(fieldName))
                {
                    var fieldPropertyValueCollection = FieldDataMapping[fieldName];
                    if (fieldPropertyValueCollection != null)
                    {
                        // Removing before adding keeps the handler attached exactly once however
                        // often the field is read, and hooks up entries stored through the setter
                        // or copied by Clone.
                        fieldPropertyValueCollection.CollectionChanged -= PropertyValueCollectionChanged;
                        fieldPropertyValueCollection.CollectionChanged += PropertyValueCollectionChanged;
                    }

                    return fieldPropertyValueCollection;
                }

                // With duplicate field names the first match wins; with no match, null is returned
                // and nothing is cached.
                var fieldDisplayDetail =
                    _displayFieldDetails.FirstOrDefault(displayField => displayField.FieldName == fieldName);
                if (fieldDisplayDetail != null)
                {
                    var result = new FieldPropertyValueCollection(fieldName, fieldDisplayDetail);
                    result.CollectionChanged += PropertyValueCollectionChanged;
                    FieldDataMapping[fieldName] = result;

                    return result;
                }

                ////the generic object does not contain the property (display field is not found)
                return null;
            }
            set
            {
                // A value stored here is not subscribed until it is next read through the getter.
                FieldDataMapping[fieldName] = value;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public virtual IEnumerator<FieldPropertyValueCollection> GetEnumerator()
        {
            return FieldDataMapping.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public virtual FieldValueCollection Clone()
        {
            try
            {
                var result = new FieldValueCollection(
                    _displayFieldDetails.Convert(displayField => (ViewElementDisplayField)displayField.Clone())
                        .ToList())
                {
                    // Each entry is cloned, but the copies are not yet subscribed to the new
                    // instance.
                    FieldDataMapping =
                        FieldDataMapping.ToDictionary(
                            entry => entry.Key,
                            entry => entry.Value != null ? entry.Value.Clone() : null)
                };

                return result;
            }
            catch (Exception exc)
            {
                // The runtime type name is logged, then the exception is rethrown with its
                // original stack trace.
                CrossCuttingExceptionLogger.LogException(exc, string.Format("cloning [{0}]", GetType().Name));
                throw;
            }
        }

        private void PropertyValueCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Copying to a local first means a handler removed between the null check and the call
            // cannot cause a null invocation.
            var handler = CollectionChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
