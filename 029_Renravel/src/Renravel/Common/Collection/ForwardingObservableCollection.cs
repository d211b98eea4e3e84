/*
 * Re-raises every change notification of this collection on each collection registered with
 * ForwardEventsTo. OnCollectionChanged first notifies this instance's own listeners, then calls
 * the same method on each target with the same arguments. Targets do the same, so a notification
 * travels along a chain of registrations.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Renravel.Common.Collection
{
    public class ForwardingObservableCollection<TElement>: ObservableCollection<TElement>
    {
        private readonly HashSet<ForwardingObservableCollection<TElement>> _collectionsReceivingEvents;

        public ForwardingObservableCollection()
        {
            _collectionsReceivingEvents = new HashSet<ForwardingObservableCollection<TElement>>();
        }

        public ForwardingObservableCollection(IEnumerable<TElement> collection)
            : base(collection)
        {
            _collectionsReceivingEvents = new HashSet<ForwardingObservableCollection<TElement>>();
        }

        public void ForwardEventsTo(ForwardingObservableCollection<TElement> other)
        {
            // Registering the same collection twice has no effect, because the set keeps one
            // entry.
            _collectionsReceivingEvents.Add(other);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            base.OnCollectionChanged(eventArgs);

            foreach (var other in _collectionsReceivingEvents)
            {
                // Only the target's listeners are notified; the target's items stay unchanged.
                other.OnCollectionChanged(eventArgs);
            }
        }
    }
}
