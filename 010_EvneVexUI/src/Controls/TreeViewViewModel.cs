/*
 * Keeps a tree's selection and expansion state, and its text filter, in terms of node persistence
 * paths joined with a backslash. SaveUIState records the selected paths, the keyboard-focused path
 * and the expanded paths from already-loaded nodes only. LoadUIStateCore replays that state in a
 * fixed order: it collapses every loaded node, re-expands the saved paths (loading children as
 * needed), focuses the active node, then restores the selection. Setting Filter rebuilds
 * FilteredItems from ComputeNodesInFilter, and ShowWatermark is re-raised whenever that set is
 * replaced or changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvneVex.Utility;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Model for a <see cref="System.Windows.Controls.TreeView"/>.
    /// </summary>
    /// <typeparam name="TNode">Type of node contained in the tree. Must implement <see cref="ITreeNodeViewModel{TNode}"/>.</typeparam>
    public class TreeViewViewModel<TNode> : ItemsControlViewModel<TNode>, ITreeViewViewModel<TNode>
        where TNode : ITreeNodeViewModel<TNode>
    {
        private string _filter;
        private IFilteredItemsSource _filteredItems;
        private Func<object, IEnumerable<object>> _filterParentEvaluator;

        public TreeViewViewModel()
        {
            // The default evaluator reports a node's single Parent as its filter parent; callers
            // may replace it through the property.
            FilterParentEvaluator = GetFilterParents;
        }

        #region UI State

        public override object SaveUIState()
        {
            var state = new TreeViewUIState();
            // If more than one selected node reports keyboard focus, the last one visited becomes
            // ActiveNodePath.
            foreach (var node in SelectedItems)
            {
                var path = node.GetPersistencePath("\\");
                state.SelectedNodePaths.Add(path);
                if (node.IsKeyboardFocused)
                {
                    state.ActiveNodePath = path;
                }
            }

            // autoLoadChildren is false so saving never forces lazy children to load; only
            // expanded nodes that are already loaded are recorded.
            foreach (var node in Items.DescendantsAndSelf(autoLoadChildren: false).Where(n => n.IsExpanded))
            {
                var path = node.GetPersistencePath("\\");
                state.ExpandedNodePaths.Add(path);
            }

            return state;
        }

        protected override void LoadUIStateCore(object state)
        {
            var viewState = (TreeViewUIState)state;

            // Collapsing every loaded node first ensures nodes expanded now but absent from the
            // saved state end up collapsed.
            foreach (var node in this.GetAllNodes(autoLoadChildren: false))
            {
                node.IsExpanded = false;
            }

            // Lookups may load children to reach deep paths; paths that no longer resolve give
            // null and are dropped. The query is lazy and runs inside the foreach.
            var expandedNodePathsWithValidNodes = viewState.ExpandedNodePaths
                .Select(p => this.FindNodeByPersistencePath(p, autoLoadChildren: true))
                .Where(n => n != null);
            foreach (var node in expandedNodePathsWithValidNodes)
            {
                node.IsExpanded = true;
            }

            // Focus is restored before the selection, so the active node is focused even if it is
            // not among the selected nodes.
            if (!string.IsNullOrEmpty(viewState.ActiveNodePath))
            {
                var node = this.FindNodeByPersistencePath(viewState.ActiveNodePath, autoLoadChildren: true);
                node?.Focus();
            }

            var selectedNodes = viewState.SelectedNodePaths
                .Select(p => this.FindNodeByPersistencePath(p, autoLoadChildren: true))
                .Where(n => n != null)
                .Cast<IItemViewModel>()
                .ToList();
            // When no saved path resolves, for example after every selected node was removed, the
            // first root item is selected instead; that is the default value when Items is empty.
            if (!selectedNodes.Any())
            {
                ChangeSelection(Items.FirstOrDefault());
            }
            else
            {
                ChangeSelection(selectedNodes);
            }
        }

        #endregion

        public string Filter
        {
            get => _filter;
            set
            {
                // FilteredItems is rebuilt even when the text is unchanged; null or whitespace
                // text clears it to null, which ends filtering.
                SetProperty(ref _filter, value);
                FilteredItems = string.IsNullOrWhiteSpace(_filter) ? null : new FilteredItemsSource(ComputeNodesInFilter());
            }
        }

        /// <summary>
        /// Derives the displayed filtered items from the tree.
        /// </summary>
        /// <remarks>
        /// Virtualized so the nodes only exist while the filter is active.
        /// Can be overridden for full pseudo-virtualization where nodes are
        /// generated on demand. The default implementation uses a heuristic
        /// to match exactly what will be displayed based on implementations
        /// of <see cref="ITreeNodeViewModel{TNode}.ShouldIncludeInFilter"/>.
        /// </remarks>
        protected virtual IEnumerable<TNode> ComputeNodesInFilter()
        {
            // Loads children throughout the whole tree so every node can be tested with
            // ShouldIncludeInFilter.
            return this.GetAllNodes(autoLoadChildren: true).Where(n => n.ShouldIncludeInFilter);
        }

        public IFilteredItemsSource FilteredItems
        {
            get => _filteredItems;
            set
            {
                // Each non-null source gets its own handler, so the watermark tracks items added
                // to or removed from the current filtered set.
                SetProperty(ref _filteredItems, value);
                NotifyPropertyChanged(nameof(ShowWatermark));

                if (_filteredItems != null)
                {
                    _filteredItems.CollectionChanged += (s, e) =>
                    {
                        NotifyPropertyChanged(nameof(ShowWatermark));
                    };
                }
            }
        }

        public Func<object, IEnumerable<object>> FilterParentEvaluator
        {
            get => _filterParentEvaluator;
            set => SetProperty(ref _filterParentEvaluator, value);
        }

        /// <summary>
        /// True only while a non-blank filter has produced a filtered set containing zero nodes.
        /// </summary>
        public bool ShowWatermark => !string.IsNullOrWhiteSpace(Filter) && FilteredItems != null && FilteredItems.Count == 0;


        /// <summary>
        /// Gets the current selection, rolled up so that only parent nodes appear in the list.
        /// </summary>
        public IEnumerable<TNode> SelectedItemsRollup
        {
            get
            {
                // A node is kept only when none of its ancestors is also selected; for example, if
                // A and its child B are both selected, only A is returned.
                return SelectedItems
                    .Where(n => !n.Ancestors<TNode>().Intersect(SelectedItems).Any());
            }
        }

        internal static IEnumerable<object> GetFilterParents(object item)
        {
            // Items that are not tree nodes yield nothing; tree nodes yield exactly their Parent.
            if (item is ITreeNodeViewModel node)
            {
                yield return node.Parent;
            }
        }

        /// <summary>
        /// Provides a source of which items display on the tree view during filtering.
        /// </summary>
        private class FilteredItemsSource : ReadOnlyObservableSet<TNode>, IFilteredItemsSource
        {
            public FilteredItemsSource(IEnumerable<TNode> nodesInFilter)
            {
                foreach (var node in nodesInFilter)
                {
                    // Nodes are added in the order the filter query produces them.
                    AddItem(node);
                }
            }

            /// <summary>
            /// The item is ignored; every item reports that its descendants are included by
            /// default.
            /// </summary>
            public FilterDescendantBehavior GetFilterDescendantsBehavior(object item)
            {
                return FilterDescendantBehavior.IncludeDescendantsByDefault;
            }
        }
    }
}
