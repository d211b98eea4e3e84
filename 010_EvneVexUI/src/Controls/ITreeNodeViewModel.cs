/*
 * Declares the tree-node contract that ITreeViewViewModel<TNode> requires. ITreeNodeViewModel adds
 * expansion state, a parent link, three child collections, a filter flag, a per-node sort comparer
 * and a tree link to the item contract. ITreeNodeViewModel<TNode> re-declares the links with the
 * node type itself. NotifyChildrenChanged and RefreshExpandable are parameterless calls made on a
 * node.
 */
using EvneVex.UI.Controls;
using Microsoft.VisualStudio.Imaging.Interop;
using System;
using System.Collections;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// The visitor receives a node and an int index and returns a bool; the invoking traversal
    /// gives both their meaning.
    /// </summary>
    public delegate bool NodeVisitorFunction<TNode>(TNode data, int dataIndex) where TNode : ITreeNodeViewModel;

    public interface ITreeNodeViewModel
        : IItemViewModel,
          IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable,
          IEditableLabelHostViewModel,
          IEditableContentControlViewModel
    {
        bool IsExpanded { get; set; }
        bool IsExpandable { get; }
        ImageMoniker ExpandedIcon { get; }
        ITreeNodeViewModel Parent { get; set; }
        IReadOnlyItemCollection ChildrenAutoLoad { get; }
        IReadOnlyItemCollection ChildrenNoAutoLoad { get; }
        IReadOnlyItemCollection ChildrenVerifyLoaded { get; }
        bool ShouldIncludeInFilter { get; }
        /// <summary>
        /// This per-node IComparer is separate from the SortComparer that the items control itself
        /// exposes.
        /// </summary>
        IComparer SortComparer { get; }
        ITreeViewViewModel Tree { get; set; }
        void NotifyChildrenChanged();
        void RefreshExpandable();
    }

    /// <summary>
    /// TNode must be the implementing node type. Each new member hides its untyped counterpart, so
    /// typed callers get TNode while both versions must be implemented.
    /// </summary>
    public interface ITreeNodeViewModel<TNode>
        : IItemViewModel<TNode>,
          ITreeNodeViewModel,
          IItemViewModel,
          IViewModel,
          IServiceProvider,
          IPersistUIState,
          IDragSourceViewModel,
          IDropTargetViewModel,
          INotifyPropertyChanged,
          IDataErrorInfo,
          IDisposable,
          IEditableLabelHostViewModel,
          IEditableContentControlViewModel
        where TNode : ITreeNodeViewModel<TNode>
    {
        new ITreeViewViewModel<TNode> Tree { get; set; }
        new TNode Parent { get; set; }
        new IReadOnlyItemCollection<TNode> ChildrenAutoLoad { get; }
        new IReadOnlyItemCollection<TNode> ChildrenNoAutoLoad { get; }
        new IReadOnlyItemCollection<TNode> ChildrenVerifyLoaded { get; }
    }
}
