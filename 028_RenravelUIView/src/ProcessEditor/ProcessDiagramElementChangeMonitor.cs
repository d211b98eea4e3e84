using Mindscape.WpfDiagramming;
using Mindscape.WpfDiagramming.Foundation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using MiriRa.Process;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// Monitors a diagram, so that we can raise an event when the user makes a non-visual
    /// change to the diagram.
    /// </summary>
    public class ProcessDiagramElementChangeMonitor
    {
        private readonly HashSet<INotifyCollectionChanged> _collections = new HashSet<INotifyCollectionChanged>();

        /// <summary>
        /// Gets or sets a value indicating whether detected changes are reported.
        /// </summary>
        private bool HasChanges { get; set; }

        /// <summary>
        /// Occurs when a change is made to any of the object graphs we're monitoring.
        /// </summary>
        public event EventHandler ChangeDetected;

        public ProcessDiagramElementChangeMonitor(
            ObservableCollection<IDiagramNode> diagramNodes,
            ObservableCollection<IDiagramConnection> diagramConnections)
        {
            MonitorCollection<ObservableCollection<IDiagramNode>, IDiagramNode>(diagramNodes);
            MonitorCollection<ObservableCollection<IDiagramConnection>, IDiagramConnection>(diagramConnections);
            // Reporting starts enabled; items already in the collections are subscribed by
            // MonitorCollection before any change can arrive.
            this.HasChanges = true;
        }

        /// <summary>
        /// Prevent any detection of changes from being raised.
        /// </summary>
        public void Pause()
        {
            this.HasChanges = false;
        }

        /// <summary>
        /// Resume detection of changes.
        /// </summary>
        public void Resume()
        {
            this.HasChanges = true;
        }

        /// <summary>
        /// Stop monitoring for changes in the diagram.
        /// </summary>
        public void StopMonitoring()
        {
            foreach (var collection in _collections)
            {
                collection.CollectionChanged -= collection_CollectionChanged;
                // Detach every item the collection currently holds; items removed earlier were
                // already released, apart from connections.
                Monitor((IEnumerable)collection, NotifyCollectionChangedAction.Remove);
            }
            _collections.Clear();
        }

        private void MonitorCollection<TCollection, TItem>(TCollection collection)
            where TCollection : INotifyCollectionChanged, IEnumerable<TItem>
            where TItem : INotifyPropertyChanged
        {
            // Removing before adding keeps a collection passed twice from getting two handlers and
            // raising the event twice per change.
            collection.CollectionChanged -= collection_CollectionChanged;
            collection.CollectionChanged += collection_CollectionChanged;
            if (!_collections.Contains(collection))
            {
                _collections.Add(collection);
                Monitor(collection, NotifyCollectionChangedAction.Add);
            }
        }

        /// <summary>
        /// Only Add and Remove change subscriptions; Replace, Move and Reset leave them as they
        /// are, so items brought in by a Replace or Reset are not monitored.
        /// </summary>
        private void Monitor(IEnumerable items, NotifyCollectionChangedAction action)
        {
            foreach (var item in items.OfType<INotifyPropertyChanged>())
            {
                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Unsubscribe first so an item added again, or monitored a second time,
                        // still holds exactly one handler.
                        item.PropertyChanged -= item_PropertyChanged;
                        item.PropertyChanged += item_PropertyChanged;
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Only unsubscribe on removal; an item that never had a handler is
                        // unaffected, because removing an absent delegate does nothing.
                        item.PropertyChanged -= item_PropertyChanged;
                        break;
                    default:
                        break;
                }
            }
            foreach (var item in items.OfType<INotifyPropertyChanging>())
            {
                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:
                        item.PropertyChanging -= item_PropertyChanging;
                        item.PropertyChanging += item_PropertyChanging;
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        item.PropertyChanging -= item_PropertyChanging;
                        break;
                    default:
                        break;
                }
            }
        }

        private void RaiseDetected()
        {
            // Checking for null avoids invoking an event with no subscribers.
            if (ChangeDetected != null)
            {
                ChangeDetected(this, EventArgs.Empty);
            }
        }

        private Action _pendingRevert = null;
        private DiagramConnectionPoint _oldTarget = null;
        private DiagramConnectionPoint _oldSource = null;
        private ProcessNodeConnection _connection = null;
        
        /// <summary>
        /// Clears any captured state of a connection.
        /// </summary>
        private void ConnectionPendingChange()
        {
            _pendingRevert = null;
            _oldTarget = null;
            _oldSource = null;
            _connection = null;
        }

        /// <summary>
        /// Despite the name this only raises ChangeDetected, and only while reporting is not
        /// paused.
        /// </summary>
        private void RevertIfLayoutChange()
        {
            if (HasChanges)
            {
                RaiseDetected();
            }
        }

        private void item_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            var connection = sender as ProcessNodeConnection;
            if (connection != null)
            {
                if (connection.ToConnectionPoint == null || connection.FromConnectionPoint == null)
                {
                    return;
                }
                
                var oldTarget = connection.ToConnectionPoint;
                var oldSource = connection.FromConnectionPoint;
                // The old endpoints are captured now but only stored if the following
                // PropertyChanged finds an endpoint null, so a detach can be matched against the
                // reattach that comes next.
                _pendingRevert = () =>
                {
                    _connection = connection;
                    _oldTarget = oldTarget;
                    _oldSource = oldSource;
                };
            }
        }

        /// <summary>
        /// Called when an item in the diagram has a property changed, so we handle that by
        /// raising a change notification if that change is for a structural property.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var connection = sender as ProcessNodeConnection;
            if (connection != null)
            {
                if (connection.ToConnectionPoint == null || connection.FromConnectionPoint == null)
                {
                    // One endpoint is null, so the connection is between detach and reattach; the
                    // captured endpoints are stored instead of reporting.
                    if (_pendingRevert != null) _pendingRevert();
                    return;
                }

                // A reattach that keeps both the recorded target and source is treated as a move of
                // the same connection and is not reported; the captured state is cleared so it cannot
                // match a later change.
                if (connection == _connection &&
                    (connection.ToConnectionPoint == _oldTarget &&
                    connection.FromConnectionPoint == _oldSource))
                {
                    // the connection still has both endpoints it had before the change
                    ConnectionPendingChange();
                    return;
                }

                switch (e.PropertyName)
                {
                    case nameof(ProcessNodeConnection.FromConnectionPoint):
                    case nameof(ProcessNodeConnection.ToConnectionPoint):
                        // Clear the capture before reporting so a stale endpoint cannot suppress a
                        // later change on this connection.
                        ConnectionPendingChange();
                        RevertIfLayoutChange();
                        break;
                    default:
                        break;
                }
            }

            var node = sender as ProcessNodeBase;
            if (node != null)
            {
                switch (e.PropertyName)
                {
                    // A change of parent is structural, so it is reported; other node properties
                    // such as position are ignored.
                    case nameof(ProcessNodeBase.Parent):
                        RevertIfLayoutChange();
                        break;
                    default:
                        break;
                }
            }
        }

        private void collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // any change other than the removal of a connection is reported
            if (e.Action != NotifyCollectionChangedAction.Remove ||
                e.OldItems == null ||
                e.OldItems[0] as IDiagramConnection == null)
            {
                RevertIfLayoutChange();
            }
            
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        Monitor(e.NewItems, e.Action);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removed connections keep their handlers, so a connection that is detached
                    // and put back still reports through the endpoint logic; removed nodes are
                    // released.
                    if (e.OldItems != null && e.OldItems[0] as IDiagramConnection == null)
                    {
                        Monitor(e.OldItems, e.Action);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
