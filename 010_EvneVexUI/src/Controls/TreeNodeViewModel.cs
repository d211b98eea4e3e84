using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.ComponentModel;
using Microsoft.VisualStudio.Imaging.Interop;
using EvneVex.UI.Behaviors;
using EvneVex.Utility;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Tree Node ViewModel base class that is generic over its view-model type.
    /// </summary>
    /// <typeparam name="TNode">View-model type of the nodes in the tree.</typeparam>
    public abstract class TreeNodeViewModel<TNode> : ItemViewModel<TNode>, ITreeNodeViewModel<TNode>
            where TNode : ITreeNodeViewModel<TNode>
    {
        private bool _isExpanded;
        private ImageMoniker _expandedIcon;

        private IItemCollection<TNode> _rawChildren;
        private TNode _parent;
        private IComparer _sortComparer;


        /// <summary>
        /// Instantiate a new view model instance.
        /// </summary>
        protected TreeNodeViewModel(ITreeViewViewModel<TNode> tree, TNode parent, bool isTentativeNewEntry)
            : base(tree, isTentativeNewEntry)
        {
            // Assigning the parent also takes the tree from the parent when one is given.
            this.Parent = parent;
            this.AllowDirectDrop = true;
            this.AllowPositionalDrop = false;
        }


        /// <summary>
        /// Indicates whether the raw children collection currently has children created from the
        /// models that are wrapped by the raw children.
        /// </summary>
        private bool ChildrenAreUpToDate { get; set; }



        /// <summary>
        /// Creates a new children collection appropriate for the tree node view model type.
        /// </summary>
        /// <returns>The new collection of child items.</returns>
        private IItemCollectionCore<TNode> CreateItemCollection()
        {
            var collection = CreateItemCollection(GetItemCollectionViewCreator());

            // Any change in the children can flip IsExpandable, so the expander is refreshed on
            // each collection change.
            collection.CollectionChanged += (sender, e) => RefreshExpandable();

            return collection;
        }


        /// <summary>
        /// Creates a new children collection appropriate for the tree node view model type.
        /// </summary>
        /// <param name="viewCreator">Callback to obtain the view to create for the collection.</param>
        /// <returns>The new collection of child items.</returns>
        protected virtual IItemCollectionCore<TNode> CreateItemCollection(
            System.Func<IList, ICollectionView> viewCreator)
        {
            return new TreeNodeCollection<TNode>(this, viewCreator);
        }


        /// <summary>
        /// Gets the function that should be used to create the collection view.
        /// </summary>
        /// <returns>The view creator for the item collection.</returns>
        protected virtual System.Func<IList, ICollectionView> GetItemCollectionViewCreator()
        {
            return ItemCollection<TNode>.GetSortByLabelViewCreator(SortComparer);
        }


        /// <summary>
        /// Initial creation method for the sort comparer.  Overrides anywhere should take care to do a
        /// fast computation that does not trigger data lookups as this method is called from UX thread.
        /// </summary>
        /// <returns>A new comparer.</returns>
        protected virtual IComparer CreateSortComparer()
        {
            // The comparer is computed lazily and cached on first access, so later changes to the
            // tree comparer are not picked up by this node.
            return Tree.SortComparer;
        }


        /// <summary>
        /// Gets a comparison object that can be used to sort the tree.  The returned comparer should be
        /// fast and not retrieve data not already in memory.
        /// </summary>
        public IComparer SortComparer => _sortComparer ?? (_sortComparer = CreateSortComparer());


        public override void OnAfterCancelAdd()
        {
            // Reloads the parent's children so the cancelled tentative entry's slot is reconciled
            // against the models; throws if this node has no parent.
            Parent.NotifyChildrenChanged();
        }


        protected override string GetItemPath()
        {
            return this.GetPath(@"\");
        }


        protected override IEnumerable<TNode> GetDeletionSelection()
        {
            return Tree.SelectedItemsRollup;
        }


        public virtual bool ShouldIncludeInFilter
        {
            // With an empty filter nothing is included; otherwise the label match is
            // case-insensitive.
            get { return (string.IsNullOrEmpty(Tree.Filter) == false) && Label.Text.Contains(Tree.Filter, StringComparison.OrdinalIgnoreCase); }
        }


        /// <summary>
        /// Event method called when the children collection of this node has changed.
        /// </summary>
        protected virtual void OnChildrenChanged()
        {
        }


        /// <summary>
        /// Gets a string representation of this object; the label of this node.
        /// </summary>
        /// <returns>The string representation of this object.</returns>
        public override string ToString()
        {
            return this.GetLabelPath(@"\");
        }


        protected override void DisposeCore()
        {
            // Accessing RawChildren creates an empty collection if none exists, but does not load
            // children from the models.
            foreach (TNode child in RawChildren)
            {
                child.Dispose();
            }

            base.DisposeCore();
        }

        #region INotifyPropertyChanged members


        /// <summary>
        /// Gets whether this node can be expanded.
        /// </summary>
        public bool IsExpandable
        {
            // Checks the backing field so that a query never creates or loads children; until then
            // only IsExpandableCore decides.
            get { return _rawChildren?.Any() == true || IsExpandableCore; }
        }


        /// <summary>
        /// Gets whether this node can be expanded.
        /// </summary>
        protected virtual bool IsExpandableCore => false;

        /// <summary>
        /// Explicit interface implementation to expose the Parent property as the Base
        /// parent interface..
        /// </summary>
        ITreeNodeViewModel ITreeNodeViewModel.Parent
        {
            get { return this.Parent; }
            set { this.Parent = (TNode) value; }
        }

        /// <summary>
        /// Gets or sets the parent of this node.  Properly accounts for dispatcher thread.
        /// </summary>
        public TNode Parent
        {
            get { return _parent; }
            set
            {
                // The tree is not cleared when the parent is set to null.
                _parent = value;

                if (_parent != null)
                {
                    this.Tree = _parent.Tree;
                }
            }
        }


        /// <summary>
        /// Explicit interface implementation to expose the property ChildrenAutoLoad as the base
        /// interface type.
        /// </summary>
        IReadOnlyItemCollection ITreeNodeViewModel.ChildrenAutoLoad => this.ChildrenAutoLoad;

        /// <summary>
        /// Gets the children of this node.  This automatically handles loading the children
        /// for the UI thread on behalf of the caller.  It also supports off-thread loading and
        /// marshals into the dispatcher thread.
        /// </summary>
        public IReadOnlyItemCollection<TNode> ChildrenAutoLoad
        {
            get
            {
                EnsureChildrenAreLoaded();

                // After the load this is the same collection as ChildrenNoAutoLoad.
                return RawChildren;
            }
        }


        /// <summary>
        /// Explicit interface implementation to expose the property ChildrenNoAutoLoad as the base
        /// interface type.
        /// </summary>
        IReadOnlyItemCollection ITreeNodeViewModel.ChildrenNoAutoLoad => this.RawChildren;

        /// <summary>
        /// Gets the children of this node.  This option supports seeing incomplete children and
        /// should be used carefully.  Also, this method has the downside that the pending-delete
        /// node is not fetched.
        /// </summary>
        public IReadOnlyItemCollection<TNode> ChildrenNoAutoLoad => this.RawChildren;


        /// <summary>
        /// Explicit interface implementation to expose the property ChildrenVerifyLoaded as the base
        /// interface type.
        /// </summary>
        IReadOnlyItemCollection ITreeNodeViewModel.ChildrenVerifyLoaded => this.ChildrenVerifyLoaded;

        /// <summary>
        /// Returns the children of this node after validating that the children are loaded for
        /// the master data provider (know loaded for the correct main model).  If the children are
        /// not up-to-date, no off-thread access occurs but rather an exception is thrown.
        /// </summary>
        public IReadOnlyItemCollection<TNode> ChildrenVerifyLoaded
        {
            get
            {
                // Throws instead of loading so that callers which must not trigger GetChildModels
                // fail fast.
                if (!ChildrenAreUpToDate)
                {
                    throw new System.InvalidOperationException(
                        "ChildrenVerifyLoaded property called when the children are not up-to-date.");
                }

                return this.RawChildren;
            }
        }


        /// <summary>
        /// Gets a list of children of this node.  These children are not marked as pending-delete.
        /// </summary>
        private IItemCollection<TNode> RawChildren
        {
            get
            {
                if (_rawChildren == null)
                {
                    _rawChildren = CreateItemCollection();
                }

                return _rawChildren;
            }
        }


        /// <summary>
        /// Gets or sets whether this node is in an expanded state.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Expanding a node with nothing to show is ignored, but collapsing is always
                // allowed.
                if (_isExpanded == false && value == true && !IsExpandable)
                {
                    return;
                }

                SetProperty(ref _isExpanded, value, nameof(IsExpanded));

                // When a child item is expanded, be sure the parent is also expanded.
                if (_isExpanded && Parent != null)
                {
                    // Recurses up to the root, so expanding one node opens every ancestor.
                    Parent.IsExpanded = true;
                }

                if (_isExpanded)
                {
                    // Loading happens after the notification, so the view sees the node expanded
                    // before its children are fetched.
                    EnsureChildrenAreLoaded();
                }
            }
        }


        /// <summary>
        /// Explicit interface implementation to expose the Tree property as the base
        /// interface property type.
        /// </summary>
        ITreeViewViewModel ITreeNodeViewModel.Tree
        {
            get { return this.Tree; }
            set { this.Tree = (ITreeViewViewModel<TNode>) value; }
        }

        /// <summary>
        /// Gets or sets the parent tree for nodes in this tree.
        /// </summary>
        public ITreeViewViewModel<TNode> Tree
        {
            get { return (ITreeViewViewModel<TNode>) this.ItemsControl; }
            set { this.ItemsControl = value; }
        }


        /// <summary>
        /// Gets or sets the icon to display when the node is expanded.  If null then the process
        /// is transparent.
        /// </summary>
        public ImageMoniker ExpandedIcon
        {
            get { return _expandedIcon; }
            set
            {
                SetProperty(ref _expandedIcon, value, nameof(ExpandedIcon));
            }
        }


        #endregion INotifyPropertyChanged members


        #region DragSourceViewModelBase members

        public override void Drop(IDropInfo dropInfo)
        {
            base.Drop(dropInfo);

            // A drop can add children to this node, so the expander state is refreshed afterwards.
            RefreshExpandable();
        }
        #endregion


        #region DropTargetViewModelBase members

        public override void DragMoveCompleted(IEnumerable sourceItems)
        {
            base.DragMoveCompleted(sourceItems);

            // Each source parent is refreshed once, since moved items may have emptied it; a node
            // without a parent yields null here, and it is skipped.
            var sourceNodes =
                sourceItems.OfType<ITreeNodeViewModel>()
                    .Select(n => n.Parent)
                    .Where(n => n != null)
                    .Distinct();

            foreach (var sourceNode in sourceNodes)
            {
                sourceNode.RefreshExpandable();
            }
        }


        #endregion


        /// <summary>
        /// Called to notify all parts of the user interface that this node shows an expandable
        /// symbol (plus sign or arrow).
        /// </summary>
        public virtual void RefreshExpandable()
        {
            NotifyPropertyChanged(nameof(IsExpandable));
        }


        /// <summary>
        /// Gets the child model objects that this object should use to determine the collection of children in
        /// this instance.
        /// </summary>
        /// <returns>The collection of children model objects.</returns>
        protected virtual IEnumerable<object> GetChildModels()
        {
            return Enumerable.Empty<object>();
        }


        /// <summary>
        /// Creates a new child view model based on the specified model.
        /// </summary>
        /// <param name="childModel">The model that the view model will represent.</param>
        /// <param name="isTentativeNewEntry">
        /// Determines whether the new view model will be treated as a tentative new entry; this means
        /// that the owner will take action to 'finalize' the new instance before saving the parent
        /// instance.  If such action is not taken, the parent instance will not be saved.
        /// </param>
        /// <returns>The newly created view model instance.</returns>
        protected virtual TNode CreateChildViewModel(object childModel, bool isTentativeNewEntry)
        {
            // The default treats the model itself as the view model, and it throws when the model
            // is not a TNode.
            return (TNode) childModel;
        }


        /// <summary>
        /// Determines whether the provided child model is the model for the provided child
        /// view model.  Used for determining whether the view model has gone stale and needs
        /// to be re-created from its underlying model.
        /// </summary>
        /// <param name="childModel">The child model to check with the provided child view model.
        /// </param>
        /// <param name="childViewModel">The child view model to check with the provided child
        /// model.</param>
        /// <returns>True if the provided model has changed to become a different model and this
        /// object needs to reconsturct the child view model.</returns>
        protected virtual bool IsViewModelForModel(object childModel, TNode childViewModel)
        {
            // Null models never match, so a null entry from GetChildModels always produces a new
            // view model.
            if (childModel == null)
            {
                return false;
            }

            return childModel.Equals(childViewModel);
        }


        /// <summary>
        /// Adds a tentative child to this instance.  A tentative child indicates that the mode outside of the
        /// view-model may not know about the new state in the view-model.  It is the responsibility of the
        /// external-to-the-view-model logic to dispose of tentative children.
        /// 
        /// A tentative child may be added when the user adds a new item to the view but the model has not been
        /// updated to contain the new item.
        /// </summary>
        /// <param name="childModel">The model to be used as the underlying state for the child to be added.</param>
        /// <param name="insertIndex">Specifies where to put the new child.  If -1 then the end of the child collection
        /// will be used, this is the default.</param>
        public void AddTentativeChild(object childModel, int insertIndex = -1)
        {
            // Tentative children survive reloads, because EnsureChildrenAreLoaded only reconciles
            // non-tentative entries.
            var childViewModel = CreateChildViewModel(childModel, isTentativeNewEntry: true);

            // Any negative index appends the child.
            if (insertIndex >= 0)
            {
                RawChildren.Insert(insertIndex, childViewModel);
            }
            else
            {
                RawChildren.Add(childViewModel);
            }

            // Expanding forces the new child into view and opens every ancestor.
            IsExpanded = true;
        }


        /// <summary>
        /// Call this method to mark the children collection as out-of-date.  Next time the children is
        /// read, they will be fetched using <see cref="GetChildModels"/>.
        /// </summary>
        public void NotifyChildrenChanged()
        {
            ChildrenAreUpToDate = false;

            // Only expanded nodes reload right away, while collapsed ones reload when they are
            // next read.
            if (IsExpanded)
            {
                // If the children are already expanded, go ahead and fetch the children.
                EnsureChildrenAreLoaded();
            }
            else if (!IsExpandable)
            {
                // If the children are already known not to be expanded, go ahead and clear the children.
                RawChildren.Clear();
            }

            // Refreshes IsExpandable and other bindings even when the children have not been
            // fetched.
            NotifyAllPropertiesChanged();
        }


        /// <summary>
        /// Updates the child view models on this instance based on the values provided by the child model
        /// collection.
        /// </summary>
        internal void EnsureChildrenAreLoaded()
        {
            if (ChildrenAreUpToDate)
            {
                return;
            }

            // The flag is set before loading so that calls made during the load, such as Add or
            // Insert through the collection, do not start a reload. If GetChildModels throws, the
            // node still counts as up to date.
            ChildrenAreUpToDate = true;

            bool didChange = false;
            {
                IList<object> childModels = GetChildModels().ToList();

                var existingChildModelsToViewModels = new Dictionary<object, TNode>();
                // Iterates over a copy because entries are removed from RawChildren inside the
                // loop.
                foreach (var viewModel in RawChildren.Where(vm => vm.IsTentativeNewEntry == false).ToList())
                {
                    object model = childModels.FirstOrDefault(
                        (m) => IsViewModelForModel(m, viewModel));
                    if (model != null)
                    {
                        // If two view models match the same model, Add throws on the duplicate
                        // key.
                        existingChildModelsToViewModels.Add(model, viewModel);
                    }
                    else
                    {
                        didChange = true;
                        // This is a view-model on an object that no longer exists
                        RawChildren.Remove(viewModel);
                    }
                }

                // Inserting new view models at their model index keeps the order of the models,
                // provided the surviving entries already match the model order. For example, with
                // models A, B, C and existing A and C, B is inserted at index 1.
                for (int index = 0; index < childModels.Count; ++index)
                {
                    var childModel = childModels[index];

                    if (existingChildModelsToViewModels.ContainsKey(childModel))
                    {
                        continue;
                    }

                    didChange = true;

                    var childViewModel = CreateChildViewModel(childModel, false);
                    if (childViewModel == null)
                    {
                        // A null view model from an override is treated as an error rather than
                        // being skipped.
                        throw new InvalidOperationException(
                            $"Failed to create view model for child model object: {childModel}.");
                    }

                    RawChildren.Insert(index, childViewModel);
                }
            }

            if (didChange)
            {
                OnChildrenChanged();
            }
        }
    }
}
