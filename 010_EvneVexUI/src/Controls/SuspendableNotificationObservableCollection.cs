/*
 * Batches changes to an observable collection by counting nested suspensions. Each
 * SuspendChangeNotification call raises the count and returns a token, and disposing the token
 * lowers it. While the count is above zero, collection changes are swallowed but remembered, and
 * property changes are dropped. When the count drops back to zero, the collection raises Count,
 * Item[] and a Reset together.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// An observable collection whose change notifications can be held back during a batch; when
    /// the last suspension ends, one Reset is raised if anything changed meanwhile.
    /// </summary>
    public class SuspendableNotificationObservableCollection<T> : ObservableCollection<T>, ISuspendableChangeNotification
    {
        private int _suspendCount;
        private bool _changedWhileSuspended;

        public IDisposable SuspendChangeNotification()
        {
            // Suspensions nest, and notifications come back only after every token is disposed.
            this._suspendCount++;
            return new Resumer(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this._suspendCount > 0)
            {
                this._changedWhileSuspended = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The Count and Item[] changes dropped here are raised again by Resume when a
            // collection change was recorded.
            if (this._suspendCount == 0)
            {
                base.OnPropertyChanged(e);
            }
        }

        private void Resume()
        {
            if (--this._suspendCount == 0 && this._changedWhileSuspended)
            {
                this._changedWhileSuspended = false;
                base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
                base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private sealed class Resumer : IDisposable
        {
            private SuspendableNotificationObservableCollection<T> _collection;

            public Resumer(SuspendableNotificationObservableCollection<T> collection) => this._collection = collection;

            public void Dispose()
            {
                this._collection?.Resume();
                // Clearing the reference makes a second Dispose do nothing, so one token never
                // lowers the count twice.
                this._collection = null;
            }
        }
    }
}
