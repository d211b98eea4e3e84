/*
 * ListSubset is a mutable collection of index/value items that also records which window of a list
 * it stands for: the requested start index, the requested count and the list's type. Storing and
 * looking up items is handed straight to an inner List.
 */
using System.Collections;
using System.Collections.Generic;

namespace Debugging
{
    public class ListSubset : ICollection<ListSubsetItem>
    {
        private readonly List<ListSubsetItem> items;

        /// <summary>
        /// The constructor fixes this value. Count reports the items actually held, which can
        /// differ from RequestedCount in either direction.
        /// </summary>
        public int StartIndex { get; private set; }

        public int RequestedCount { get; private set; }

        public TypeReference ListType { get; set; }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// This constructor first chains to the other one, which creates the inner list that
        /// AddRange then fills.
        /// </summary>
        public ListSubset(IEnumerable<ListSubsetItem> listValues, int startIndex, int requestedCount, TypeReference listType) : this(startIndex, requestedCount, listType)
        {
            items.AddRange(listValues);
        }

        public ListSubset(int startIndex, int requestedCount, TypeReference listType)
        {
            items = new List<ListSubsetItem>();
            StartIndex = startIndex;
            RequestedCount = requestedCount;
            ListType = listType;
        }

        public void Add(ListSubsetItem item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Contains and Remove match items by both index and value equality. Remove drops only the
        /// first match.
        /// </summary>
        public bool Contains(ListSubsetItem item)
        {
            return items.Contains(item);
        }

        public void CopyTo(ListSubsetItem[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(ListSubsetItem item)
        {
            return items.Remove(item);
        }

        public IEnumerator<ListSubsetItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This overload wraps the pair in a ListSubsetItem and adds it without checking for
        /// duplicates.
        /// </summary>
        public void Add(int index, object content)
        {
            items.Add(new ListSubsetItem(index, content));
        }
    }
}
