/*
 * Arranges display fields into a tree by their Grouping path. Each grouping name becomes a shared
 * group node at its depth, and the field becomes a leaf under the deepest group. Fields without
 * grouping become roots. Enumerating the aggregate yields only the top-level items, and callers
 * walk Children to go deeper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    internal class DisplayFieldHierarchyItem
    {
        private readonly List<DisplayFieldHierarchyItem> _children;
        private string _groupName;
        public string GroupName
        {
            get => _groupName;
            private set => _groupName = value;
        }

        /// <summary>
        /// Group nodes have a GroupName and field leaves have a DisplayField, so exactly one of the
        /// two is set, depending on the constructor used.
        /// </summary>
        public string DisplayName => GroupName ?? DisplayField.FieldName;

        public List<DisplayFieldHierarchyItem> Children => _children;

        public ViewElementDisplayField DisplayField { get; private set; }

        public DisplayFieldHierarchyItem(ViewElementDisplayField displayField)
        {
            _children = new List<DisplayFieldHierarchyItem>();
            DisplayField = displayField;
        }

        public DisplayFieldHierarchyItem(string name)
        {
            _children = new List<DisplayFieldHierarchyItem>();
            GroupName = name;
        }
    }

    internal class DisplayFieldHierarchyAggregate : IEnumerable<DisplayFieldHierarchyItem>
    {
        private readonly List<DisplayFieldHierarchyItem> _roots;

        public DisplayFieldHierarchyAggregate()
        {
            _roots = new List<DisplayFieldHierarchyItem>();
        }

        public IEnumerator<DisplayFieldHierarchyItem> GetEnumerator()
        {
            return _roots.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        /// <summary>
        /// Fields are not de-duplicated. Adding the same field twice gives two leaves.
        /// </summary>
        public void Add(ViewElementDisplayField displayField)
        {
            if (displayField.Grouping.IsNotEmpty())
            {
                DisplayFieldHierarchyItem item = null;

                // Example: a first field with Grouping ["A","B"] creates A and then B under A. A
                // second field with ["A","C"] finds A again and adds only C. Both leaves then
                // share A.
                foreach (string grouping in displayField.Grouping)
                {
                    DisplayFieldHierarchyItem displayFieldGroupItem = FindItem(grouping, item?.Children ?? _roots);

                    if (displayFieldGroupItem == null)
                    {
                        displayFieldGroupItem = new DisplayFieldHierarchyItem(grouping);

                        if (item != null)
                        {
                            item.Children.Add(displayFieldGroupItem);
                        }
                        else
                        {
                            _roots.Add(displayFieldGroupItem);
                        }
                    }

                    item = displayFieldGroupItem;
                }

                // Because Grouping has entries, the loop ran at least once, so item refers to the
                // deepest group here.
                item.Children.Add(new DisplayFieldHierarchyItem(displayField));
            }
            else
            {
                _roots.Add(new DisplayFieldHierarchyItem(displayField));
            }
        }

        /// <summary>
        /// Only the given level is searched, so equal names at different depths stay separate
        /// nodes. Field leaves have a null GroupName and do not match a non-null name.
        /// </summary>
        private DisplayFieldHierarchyItem FindItem(string name, List<DisplayFieldHierarchyItem> items)
        {
            foreach (DisplayFieldHierarchyItem item in items)
            {
                if (item.GroupName == name)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
