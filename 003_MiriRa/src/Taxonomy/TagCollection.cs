namespace MiriRa.Taxonomy
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Renravel.Common;
    using Renravel.Common.Utility;

    #endregion

    /// <summary>
    /// Generic collection of tags
    /// </summary>
    public class TagCollection : IList<Tag>, ICloneable, INotifyCollectionChanged
    {
        #region Fields & Properties

        private readonly IList<Tag> _tags;

        /// <summary>
        /// When true, every mutating member fails through Guard.State; reads and enumeration still
        /// work.
        /// </summary>
        public bool IsImmutable { get; set; }

        /// <summary>
        /// Count of elements in the collection
        /// </summary>
        public int Count => _tags.Count;

        /// <summary>
        /// Reflects the inner list, which is always a writable List, so this is false even when
        /// IsImmutable is set.
        /// </summary>
        public bool IsReadOnly => _tags.IsReadOnly;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tags">requirement specification tags</param>
        public TagCollection(IEnumerable<Tag> tags)
        {
            // Copies the given tags into a new list, so later changes to the source sequence are
            // not seen here.
            this._tags = new List<Tag>(tags);
        }

        /// <summary>
        /// Blank constructor
        /// </summary>
        public TagCollection()
        {
            this._tags = new List<Tag>();
        }

        #endregion

        #region Indexer

        /// <summary>
        /// Indexer to get or set the tag at the given index.
        /// </summary>
        /// <param name="index">index of the tag</param>
        /// <returns>tag at the given index</returns>
        public Tag this[int index]
        {
            get { return _tags[index]; }
            set
            {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                var oldItem = _tags[index];
                _tags[index] = value;
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets an enumerator for the collection.
        /// </summary>
        /// <returns>an enumerator for the collection</returns>
        public IEnumerator<Tag> GetEnumerator()
        {
            try
            {
                // Returns the inner list enumerator, so changing the collection while enumerating
                // throws on the next step.
                return this._tags.GetEnumerator();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting enumerator");
                throw;
            }
        }

        /// <summary>
        /// Adds the given item to the collection.
        /// </summary>
        /// <param name="item">item to add to the collection</param>
        public void Add(Tag item)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");
                this._tags.Add(item);
                // Listeners are notified only after the item is stored; if the guard throws,
                // nothing is added and no event is raised.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding tag [{0}]", item);
                throw;
            }
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            try
            {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");
                this._tags.Clear();
                // Reset carries no items, so listeners must re-read the whole collection.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "clearing tag collection. ");
                throw;
            }
        }

        /// <summary>
        /// Determines whether the collection contains the given item.
        /// </summary>
        /// <param name="item">item to determine inclusion within the collection</param>
        /// <returns>whether the collection contains the given item</returns>
        public bool Contains(Tag item)
        {
            try
            {
                return this._tags.Contains(item);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether tag collection contains tag [{0}]", item);
                throw;
            }
        }

        /// <summary>
        /// Copies the collection to the given array.
        /// </summary>
        /// <param name="array">array to copy the collection contents</param>
        /// <param name="arrayIndex">index at which to start copying</param>
        public void CopyTo(Tag[] array, int arrayIndex)
        {
            try
            {
                // Copying leaves this collection unchanged, so no event is raised.
                this._tags.CopyTo(array, arrayIndex);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "copying contents of tag collection to the given array");
                throw;
            }
        }

        /// <summary>
        /// Removes the given item from the collection.
        /// </summary>
        /// <param name="item">item to remove from the collection</param>
        /// <returns>whether the item was successfully removed from the collection</returns>
        public bool Remove(Tag item)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                var returnValue = this._tags.Remove(item);
                // The Remove event is raised even when the item was not found and the return value
                // is false.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));

                return returnValue;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing tag [{0}]", item);
                throw;
            }
        }

        /// <summary>
        /// Finds the index of the given item.
        /// </summary>
        /// <param name="item">item to find</param>
        /// <returns>index of the given item</returns>
        public int IndexOf(Tag item)
        {
            try
            {
                return this._tags.IndexOf(item);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the index of tag [{0}]", item);
                throw;
            }
        }

        /// <summary>
        /// Inserts the given item at the given index.
        /// </summary>
        /// <param name="index">index at which to insert</param>
        /// <param name="item">item to insert</param>
        public void Insert(int index, Tag item)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                this._tags.Insert(index, item);
                // The event carries the item but no index, so listeners cannot tell where it was
                // inserted.
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "inserting tag [{0}] at index [{1}]", item, index);
                throw;
            }
        }

        /// <summary>
        /// Removes the item at the given index.
        /// </summary>
        /// <param name="index">index at which to remove the item</param>
        public void RemoveAt(int index)
        {
            try
            {
                Guard.State(IsImmutable, "Cannot update an immutable collection.");

                var item = this._tags[index];
                this._tags.RemoveAt(index);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing tag at index [{0}]", index);
                throw;
            }
        }

        /// <summary>
        /// Gets an enumerator for the collection.
        /// </summary>
        /// <returns>an enumerator for the collection</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Creates a clone of this collection
        /// </summary>
        /// <returns>the cloned tag collection</returns>
        public object Clone()
        {
            try
            {
                // Each tag is cloned, so changing tags in the copy leaves this collection's tags
                // alone. The lock state is copied too, so cloning an immutable collection gives an
                // immutable one.
                return new TagCollection(_tags.Select(tag => (Tag)tag.Clone())) { IsImmutable = IsImmutable };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "cloning tag collection");
                throw;
            }
        }

        #endregion

        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises the collection changed event.
        /// </summary>
        /// <param name="eventArgs">arguments</param>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // With no subscribers the event is skipped.
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, eventArgs);
            }
        }

        #endregion
    }
}
