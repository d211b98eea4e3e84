using EvneVex.Utility;
using Microsoft.VisualStudio.Imaging.Interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a node in a tree.
    /// </summary>
    /// <typeparam name="TNode">Type of child node key that this node expects for children.</typeparam>
    public abstract class LegacyTreeNodeViewModel<TNode> : ItemViewModel<TNode>, ILegacyTreeNodeViewModel<TNode>
        where TNode : ILegacyTreeNodeViewModel<TNode>
    {
        #region Fields

        private bool _isExpanded;

        private ImageMoniker _expandedIcon;

        
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyTreeNodeViewModel{TNode}"/> class.
        /// </summary>
        /// <param name="tree">Parent tree.</param>
        /// <param name="parent">Parent node.</param>
        protected LegacyTreeNodeViewModel(ILegacyTreeViewViewModel<TNode> tree, TNode parent, bool isTentativeNewEntry) : base(tree, isTentativeNewEntry)
        {
            // Goes through the Parent setter, so a non-null parent's Tree replaces the tree passed
            // to the base constructor.
            Parent = parent;

            // These node act a little different then the ItemView, by default nodes are sorted and not ordered so we want to
            // ensure those options are set correctly. Derived nodes can overwrite these expectations.
            AllowDirectDrop = true;
            // Nodes default to sorted children, so dropping onto a node is allowed but dropping at
            // a position is not.
            AllowPositionalDrop = false;
        }

        #endregion

        /// <summary>
        /// Gets a value that can disable sorting of the tree node.
        /// Default is true.
        /// </summary>
        protected virtual bool SortChildren { get { return true; } }

        private BindableCollectionWrapper ItemCollectionWrapper { get; set; }

        // Is set to true once checking for new child models has completed.
        private bool ChildrenAreUpToDate { get; set; }


        /// <summary>
        /// Puts a wrapper between the raw child list and the view, so the view can show a
        /// placeholder child instead of the real list.
        /// </summary>
        private Func<IList, ICollectionView> WrapItemCollectionViewCreator(Func<IList, ICollectionView> viewCreator)
        {
            return list =>
            {
                if (this.ItemCollectionWrapper == null)
                {
                    // Created once and reused on later calls, so the dummy-mode state stays with
                    // the node. It starts in dummy mode only for a collapsed, expandable node with
                    // no children yet.
                    this.ItemCollectionWrapper = new BindableCollectionWrapper(list)
                    {
                        IsInDummyMode = !this.IsExpanded && this.Expandable && !this.RawChildren.Any()
                    };
                }
                return viewCreator(this.ItemCollectionWrapper);
            };
        }

        private IItemCollectionCore<TNode> CreateItemCollection()
        {
            // The view creator must be wrapped before the collection is built, or the view would
            // bind to the raw list and never see the placeholder.
            var viewCreator = WrapItemCollectionViewCreator(GetItemCollectionViewCreator());
            return CreateItemCollection(viewCreator);
        }

        protected virtual IItemCollectionCore<TNode> CreateItemCollection(Func<IList, ICollectionView> viewCreator)
        {
            return new LegacyTreeNodeCollection<TNode>(this, viewCreator);
        }

        protected virtual Func<IList, ICollectionView> GetItemCollectionViewCreator()
        {
            // By default children are sorted by label with this node's comparer.
            return ItemCollection<TNode>.GetSortByLabelViewCreator(this.SortComparer);
        }

        protected virtual IComparer CreateSortComparer()
        {
            return Tree.SortComparer;
        }

        private IComparer _sortComparer;
        protected IComparer SortComparer
        {
            get
            {
                // Created on first use and cached. If CreateSortComparer returns null, it is
                // called again on every access.
                return _sortComparer ?? (_sortComparer = CreateSortComparer());
            }
        }

        /// <inheritdoc/>
        public override void OnAfterCancelAdd()
        {
            // Marks the parent's children as stale, so they are rebuilt from its child models.
            Parent.NotifyChildrenChanged();
        }

        /// <inheritdoc/>
        protected override string GetItemPath()
        {
            // Paths use a backslash between segments.
            return this.GetPath("\\");
        }

        protected virtual void OnChildrenChanged()
        {
            // Base implementation does nothing.
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.GetLabelPath("\\");
        }

        /// <inheritdoc/>
        protected override void DisposeCore()
        {
            // Dispose my child nodes as well.
            foreach (var child in RawChildren)
            {
                child.Dispose();
            }

            base.DisposeCore();
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the node can be expanded.
        /// </summary>
        public virtual bool Expandable { get { return false; } }

        #region ILegacyTreeNode Members

        /// <summary>
        /// Gets or sets the parent node.
        /// </summary>
        /// <value>
        /// <c>null</c> if this instance is the root; otherwise a reference to the parent.
        /// </value>
        ILegacyTreeNodeViewModel ILegacyTreeNodeViewModel.Parent { get { return this.Parent; } set { this.Parent = (TNode)value; } }

        public TNode Parent
        {
            get { return _parent; }
            set
            {
                // Tree is copied only from a non-null parent; setting null leaves the current Tree
                // unchanged.
                _parent = value;
                if (_parent != null)
                {
                    this.Tree = _parent.Tree;
                }
            }
        }

        /// <summary>
        /// Gets the child nodes. Accessing this property will first ensure the tree is up to date by checking the backing model for new children.
        /// </summary>
        IReadOnlyItemCollection ILegacyTreeNodeViewModel.ChildrenAutoLoad { get { return ChildrenAutoLoad; } }

        public IReadOnlyItemCollection<TNode> ChildrenAutoLoad
        {
            get
            {
                // Reading this property may add or remove nodes by loading from the model.
                this.EnsureChildrenAreLoaded();

                return RawChildren;
            }
        }

        /// <summary>
        /// Gets the child nodes. This property can be accessed at any time without triggering an update of the tree.
        /// </summary>
        IReadOnlyItemCollection ILegacyTreeNodeViewModel.ChildrenNoAutoLoad { get { return RawChildren; } }

        public IReadOnlyItemCollection<TNode> ChildrenNoAutoLoad { get { return RawChildren; } }

        /// <summary>
        /// Gets the child nodes. An exception is thrown if the tree is out of date.
        /// This verifies that it is safe to access the collection.
        /// </summary>
        IReadOnlyItemCollection ILegacyTreeNodeViewModel.ChildrenVerifyLoaded { get { return ChildrenVerifyLoaded; } }

        public IReadOnlyItemCollection<TNode> ChildrenVerifyLoaded
        {
            get
            {
                // Throw if it's not safe to access this.
                if (!this.ChildrenAreUpToDate)
                {
                    // Also throws before the first load, since the up-to-date flag starts false.
                    throw new InvalidOperationException("ChildrenVerifyLoaded property called when the children are not up-to-date.");
                }

                return RawChildren;
            }
        }

        private IItemCollection<TNode> _rawChildren;

        private TNode _parent;

        private IItemCollection<TNode> RawChildren
        {
            get
            {
                // Created on first access; the collection is never replaced afterwards.
                return _rawChildren ?? (_rawChildren = CreateItemCollection());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not a node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Only a collapsed-to-expanded change is refused, and only for a non-expandable
                // node with no children. A node whose child collection has never been created
                // counts as empty. Collapsing is always allowed. The field is read instead of
                // RawChildren so this check does not create the collection.
                if (!_isExpanded && value && !this.Expandable && !(_rawChildren?.Any() ?? false))
                {
                    return;
                }
                base.SetProperty(ref _isExpanded, value);
                // Each ancestor's setter runs this same code, so the expansion climbs to the root.
                if (_isExpanded && Parent != null)
                {
                    // Expanding a (sub-sub-sub-)node means we need to expand its ancestors as well.
                    Parent.IsExpanded = true;
                }

                // If this node was expanded, make sure we get up-to-date before allowing anyone to access the child items.
                if (_isExpanded)
                {
                    // Expanding an already loaded node costs nothing here, since the load returns
                    // at once while the flag is set.
                    EnsureChildrenAreLoaded();
                }
            }
        }

        ILegacyTreeViewViewModel ILegacyTreeNodeViewModel.Tree { get { return Tree; } set { Tree = (ILegacyTreeViewViewModel<TNode>)value; } }

        /// <summary>
        /// Gets a reference to the tree the node belongs to (or is the root of).
        /// </summary>
        public ILegacyTreeViewViewModel<TNode> Tree { get { return (ILegacyTreeViewViewModel<TNode>)ItemsControl; } set { ItemsControl = value; } }

        /// <summary>
        /// Gets or sets the icon to display when the node is expanded.
        /// </summary>
        public ImageMoniker ExpandedIcon
        {
            get
            {
                return _expandedIcon;
            }
            set
            {
                base.SetProperty(ref _expandedIcon, value);
            }
        }
        #endregion

        /// <summary>
        /// Generates a list of child objects to use as the models for the child view models.
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerable<object> GetChildModels()
        {
            return Enumerable.Empty<object>();
        }

        protected virtual TNode CreateChildViewModel(object childModel, bool isTentativeNewEntry)
        {
            // The default treats each model as its own view model; a model that is not a TNode
            // makes this cast throw.
            return (TNode)childModel;
        }

        protected virtual bool IsViewModelForModel(object childModel, TNode childViewModel)
        {
            // The default compares by Equals, so child models must not be null.
            return childModel.Equals(childViewModel);
        }

        /// <summary>
        /// Adds a temporary tree node for the given model and marks it as a tentative new entry.
        /// </summary>
        /// <param name="childModel">The model to create a node to view/edit</param>
        /// <param name="insertIndex">Optional index at which to insert this node.</param>
        public void AddTentativeChild(object childModel, int insertIndex = -1)
        {
            // Validate insertIndex param. Positioning a tentative child other than at the end 
            // is not supported when sorting is enabled.
            if (insertIndex >= 0 && SortChildren)
            {
                throw new InvalidOperationException("Cannot add a tentative child node at a specified " +
                    "index while sorting is enabled.");
            }

            // Add the child as a tentative new entry.
            var childNode = CreateChildViewModel(childModel, isTentativeNewEntry: true);
            // insertIndex -1 means append. Add and Insert go through LegacyTreeNodeCollection,
            // which sets Parent and runs a pending load before the tentative node goes in, so that
            // load cannot drop it.
            if (insertIndex >= 0)
            {
                RawChildren.Insert(insertIndex, childNode);
            }
            else
            {
                RawChildren.Add(childNode);
            }    
            

            // Make sure the parents are expanded so the node will be visible.
            this.IsExpanded = true;
        }

        /// <summary>
        /// Notifiy the node's back-end model has changed and an update should be performed before accessing the child nodes.
        /// </summary>
        public void NotifyChildrenChanged()
        {
            // Only the flag is reset here. A collapsed node loads on its next expansion or its
            // next ChildrenAutoLoad access.
            this.ChildrenAreUpToDate = false;

            if (this.IsExpanded)
            {
                // We don't need to wait to update, load the children now.
                this.EnsureChildrenAreLoaded();
            }
            else
            {
                // If the node isn't expanded, unload its children if they are not needed and put a dummy node in so the expander shows up.
                if (this.Expandable)
                {
                    // Existing children of a collapsed expandable node are kept; the placeholder
                    // is shown only when there are none, because dummy mode hides real children.
                    if (this.ItemCollectionWrapper != null && !this.ItemCollectionWrapper.IsInDummyMode && !this.RawChildren.Any())
                    {
                        this.ItemCollectionWrapper.IsInDummyMode = true;
                    }
                }
                else
                {
                    // Dummy mode is turned off before clearing so the removals reach the view; in
                    // dummy mode inner changes are not forwarded.
                    if (this.ItemCollectionWrapper != null)
                    {
                        this.ItemCollectionWrapper.IsInDummyMode = false;
                    }
                    this.RawChildren.Clear();
                }
            }
        }

        /// <summary>
        /// If this node needs to be refreshed, refresh it from the back-end model.
        /// </summary>
        internal void EnsureChildrenAreLoaded()
        {
            // Only do anything if we aren't up to date.
            if (this.ChildrenAreUpToDate)
            {
                return;
            }

            // Set a flag so that we don't re-enter this function (which could cause runaway loading while debugging, etc.)
            this.ChildrenAreUpToDate = true;

            // Leaving dummy mode first lets the adds and removes below reach the view instead of
            // being hidden behind the placeholder.
            if (this.ItemCollectionWrapper != null)
            {
                // Don't want to be in the dummy child mode anymore.
                this.ItemCollectionWrapper.IsInDummyMode = false;
            }

            // Loop through the child models and the child nodes to find (and remove) nodes that have been deleted. Replace deleted nodes with refreshed nodes.
            bool isNodeCollectionChanged = false;
            // Materialized once, so GetChildModels runs a single time per load.
            var allChildModels = this.GetChildModels().ToList();

            var modelNodeMap = new Dictionary<object, TNode>();

            bool hasTentativeChild = false;
            // Snapshot taken because Remove changes RawChildren while this loop runs.
            var currentChildrenSnapshot = RawChildren.ToList();
            foreach (var viewModel in currentChildrenSnapshot)
            {
                if (viewModel.IsTentativeNewEntry)
                {
                    hasTentativeChild = true;
                    continue;
                }

                // Linear search per existing node: 100 nodes against 100 models can mean up to
                // 10,000 IsViewModelForModel calls.
                var childModel = allChildModels.FirstOrDefault(m => IsViewModelForModel(m, viewModel));
                if (childModel != null)
                {
                    // Throws ArgumentException if two nodes match the same model. The dictionary
                    // keys on the model's own Equals and GetHashCode.
                    modelNodeMap.Add(childModel, viewModel);
                }
                else
                {
                    isNodeCollectionChanged = true;
                    RawChildren.Remove(viewModel);
                }
            }

            // If there's a tentative entry, find its index.
            int? tentativeChild = null;
            if (hasTentativeChild)
            {
                // Only the first tentative entry's position is used for the offset below.
                tentativeChild = RawChildren.IndexOf(vm => vm.IsTentativeNewEntry);
            }

            // Loop through the child nodes and the child models to find (and add) nodes that have been created. We also need to verify order without refreshing existing nodes.
            var listSortComparer = this.SortChildren ? this.SortComparer : null;
            // Model order drives the child order. Existing nodes are kept, not rebuilt, so their
            // state survives a refresh.
            for (int i = 0; i < allChildModels.Count; i++)
            {
                object childModel = allChildModels[i];
                TNode node;
                if (modelNodeMap.TryGetValue(childModel, out node))
                {
                    // Found the node, make sure it's in the correct order.
                    // If the tentative child shows up before its sorted index, move that index down to account.
                    if (!this.SortChildren)
                    {
                        // When tentativeChild is null the comparison is false and newIndex is i.
                        // Example: tentative entry at 1 and models A, B, C give A at 0, B at 2 and
                        // C at 3.
                        var newIndex = (i >= tentativeChild) ? i + 1 : i;
                        var oldIndex = RawChildren.IndexOf(node);
                        if (oldIndex != newIndex)
                        {
                            // Moves happen only for unsorted nodes; sorted nodes leave raw order
                            // alone because the view sorts them.
                            RawChildren.Move(oldIndex, newIndex);
                        }
                    }
                }
                else
                {
                    isNodeCollectionChanged = true;
                    // A null node here is an error, not a skipped child.
                    node = CreateChildViewModel(childModel, isTentativeNewEntry: false);
                    if (node == null)
                    {
                        throw new InvalidOperationException(string.Format("Failed to create view model for child model object: {0}.", childModel));
                    }

                    // Goes through LegacyTreeNodeCollection.Insert, which sets Parent on the new
                    // node.
                    RawChildren.Insert(i, node);
                }
            }

            // Set only by additions and removals; a Move alone does not raise OnChildrenChanged.
            if (isNodeCollectionChanged)
            {
                // Children were added/removed, or node order was changed.
                this.OnChildrenChanged();
            }
        }

        /// <summary>
        /// Wraps an innerCollection in a custom collection allowing us to override how the list's Count and
        /// items are displayed.
        /// </summary>
        /// <remarks>
        /// This wrapper allows us to show a custom child for this tree. In the case where we want an expander 
        /// displayed but the underlying collection is empty, we can overload the collection till we are expanded
        /// and then return the actual collection.
        /// </remarks>
        private class BindableCollectionWrapper : IList, INotifyCollectionChanged
        {
            /// <summary>
            /// Read-only view over the inner list. Every mutator throws, and changes must go
            /// through the inner collection. In dummy mode it exposes one placeholder and withholds
            /// inner change events.
            /// </summary>
            private const string ReadOnlyCollectionMessage = "Collection is read-only.";
            private bool _isInDummyMode;

            #region Constructors

            internal BindableCollectionWrapper(IList innerCollection)
            {
                this.InnerCollection = innerCollection;

                var innerNotifier = this.InnerCollection as INotifyCollectionChanged;
                if (innerNotifier != null)
                {
                    innerNotifier.CollectionChanged += OnInnerCollectionChanged;
                }
            }

            #endregion

            #region INotifyCollectionChanged Members
            public event NotifyCollectionChangedEventHandler CollectionChanged;

            #endregion

            #region IList, ICollection Members

            /// <summary>
            /// Placeholder node shown while in dummy mode so that the expander is displayed.
            /// </summary>
            private class DummyNode
            {
                /// <summary>
                /// Gets the label used to display the node.
                /// </summary>
                public object Label
                { get { return DummyNodeLabel.Instance; } }


                /// <summary>
                /// Gives the placeholder a Label.Text like real nodes have, so label bindings still
                /// resolve; the text is empty.
                /// </summary>
                private class DummyNodeLabel
                {
                    private DummyNodeLabel()
                    {
                    }

                    /// <summary>
                    /// Gets the text to display.
                    /// </summary>
                    public string Text
                    { get { return string.Empty; } }


                    /// <summary>
                    /// Gets the instance of the dummy node label.
                    /// </summary>
                    internal static DummyNodeLabel Instance { get; } = new DummyNodeLabel();
                }

                private DummyNode()
                {

                }

                /// <summary>
                /// One placeholder array shared by every wrapper; it always holds exactly one item.
                /// </summary>
                internal static DummyNode[] DummyNodeCollection = new DummyNode[] { new DummyNode() } ;
            }

            /// <summary>
            /// Gets or sets a value indicating whether the collection is in it's normal list state.
            /// </summary>
            internal bool IsInDummyMode
            {
                get
                {
                    return _isInDummyMode;
                }
                set
                {
                    if (value != _isInDummyMode)
                    {
                        _isInDummyMode = value;
                        // Reset is raised because the whole visible content is swapped, not a
                        // single item.
                        this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

                    }
                }
            }

            private IList ActiveList
            {
                get
                {
                    // Every read member goes through the same mode check, so Count, the indexer
                    // and the enumerator always describe the same list.
                    return (!IsInDummyMode) ? this?.InnerCollection : DummyNode.DummyNodeCollection;
                }
            }

            internal IList InnerCollection { get; }

            private void OnInnerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
               // Changes made while in dummy mode are dropped; the Reset raised on leaving dummy
               // mode makes the view re-read everything.
               if (!this.IsInDummyMode)
                { 
                    this.CollectionChanged?.Invoke(this, e); 
                }
            }

            /// <summary>
            /// Returns an enumerator for the collection.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                if (IsInDummyMode)
                {
                    return DummyNode.DummyNodeCollection.GetEnumerator();
                }
                else
                {
                    return InnerCollection.GetEnumerator();
                }
            }

            /// <summary>
            /// Gets a value indicating whether the collection is read-only.
            /// </summary>
            public bool IsReadOnly
            {
                get { return true; }
            }

            /// <summary>
            /// Gets a value indicating whether the collection has a fixed size.
            /// </summary>
            public bool IsFixedSize
            {
                get { return true; }
            }

            /// <summary>
            /// Gets the number of items in the collection.
            /// </summary>
            public int Count
            {
                get
                {
                    if (!this.IsInDummyMode)
                    {
                        return this.InnerCollection.Count;
                    }
                    else
                    {
                        // Reports 1 even when the inner list has items, which is why dummy mode is
                        // entered only for an empty list.
                        return 1;
                    }
                }
            }

            /// <summary>
            /// Gets the synchronization object of the inner collection.
            /// </summary>
            public object SyncRoot
            {
                // Taken from the inner list in either mode.
                get { return this.InnerCollection.SyncRoot; }
            }

            /// <summary>
            /// Gets a value indicating whether access to the inner collection is synchronized.
            /// </summary>
            public bool IsSynchronized
            {
                get { return this.InnerCollection.IsSynchronized; }
            }
            #endregion

            #region IList Members

            /// <summary>
            /// Gets or sets the element at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index of the element to get or set.</param>
            /// <returns>The element at the specified index.</returns>
            public object this[int index]
            {
                get
                {
                    return ActiveList[index];
                }
                set
                {
                    throw new NotSupportedException(ReadOnlyCollectionMessage);
                }
            }

            /// <summary>
            /// Adds an item to the <see cref="IList"/>.
            /// </summary>
            /// <param name="value">The object to add to the <see cref="IList"/>.</param>
            /// <returns>The position into which the new element was inserted, or -1 to indicate that the item was not inserted into the collection.</returns>
            public int Add(object value)
            {
                throw new NotSupportedException(ReadOnlyCollectionMessage);
            }

            /// <summary>
            /// Determines whether the <see cref="IList"/> contains a specific value.
            /// </summary>
            /// <param name="value">The object to locate in the <see cref="IList"/>.</param>
            /// <returns>true if the <see cref="Object"/> is found in the <see cref="IList"/>; otherwise, false.</returns>
            public bool Contains(object value)
            {
                return ActiveList.Contains(value);
            }

            /// <summary>
            /// Removes all items from the <see cref="IList"/>.
            /// </summary>
            public void Clear()
            {
                throw new NotSupportedException(ReadOnlyCollectionMessage);
            }

            /// <summary>
            /// Determines the index of a specific item in the <see cref="IList"/>.
            /// </summary>
            /// <param name="value">The object to locate in the <see cref="IList"/>.</param>
            /// <returns>The index of <paramref name="value"/> if found in the list; otherwise, -1.</returns>
            public int IndexOf(object value)
            {
                return ActiveList.IndexOf(value);
            }

            /// <summary>
            /// Inserts an item to the <see cref="IList"/> at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index at which <paramref name="value"/> should be inserted.</param>
            /// <param name="value">The object to insert into the <see cref="IList"/>.</param>
            public void Insert(int index, object value)
            {
                throw new NotSupportedException(ReadOnlyCollectionMessage);
            }

            /// <summary>
            /// Removes the first occurrence of a specific object from the <see cref="IList"/>.
            /// </summary>
            /// <param name="value">The object to remove from the <see cref="IList"/>.</param>
            public void Remove(object value)
            {
                throw new NotSupportedException(ReadOnlyCollectionMessage);
            }

            /// <summary>
            /// Removes the <see cref="IList"/> item at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index of the item to remove.</param>
            public void RemoveAt(int index)
            {
                throw new NotSupportedException(ReadOnlyCollectionMessage);
            }

            /// <summary>
            /// Copies the elements of the <see cref="ICollection"/> to an <see cref="Array"/>, starting at a particular <see cref="Array"/> index.
            /// </summary>
            /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="ICollection"/>. The <see cref="Array"/> must have zero-based indexing.</param>
            /// <param name="index">The zero-based index in array at which copying begins.</param>
            public void CopyTo(Array array, int index)
            {
                ActiveList.CopyTo(array, index);
            }
            #endregion
        }
    }
}
