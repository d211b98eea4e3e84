using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// A copy of a sequence taken at construction; DetectedChange turns true when the source
    /// reports a change before the snapshot is disposed.
    /// </summary>
    internal sealed class EnumerableSnapshot : IEnumerable, IDisposable
    {
        private readonly INotifyCollectionChanged _source;
        private readonly List<object> _items;

        public EnumerableSnapshot(IEnumerable source)
        {
            this._source = source as INotifyCollectionChanged;
            if (this._source != null)
            {
                this._source.CollectionChanged += this.OnSourceChanged;
            }
            this._items = source.Cast<object>().ToList();
        }

        public bool DetectedChange { get; private set; }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e) => this.DetectedChange = true;

        public IEnumerator GetEnumerator() => this._items.GetEnumerator();

        public void Dispose()
        {
            if (this._source != null)
            {
                this._source.CollectionChanged -= this.OnSourceChanged;
            }
        }
    }
}
