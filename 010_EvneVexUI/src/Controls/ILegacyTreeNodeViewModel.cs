/*
 * Declares the older tree-node contract. ILegacyTreeNodeViewModel adds expansion state, a parent
 * link, three child collections and a tree link to the item contract.
 * ILegacyTreeNodeViewModel<TNode> re-declares those links with the node type itself. Unlike
 * ITreeNodeViewModel, it has no filter flag, sort comparer or RefreshExpandable, and names its
 * expandability property Expandable.
 */
using EvneVex.UI.Controls;
using Microsoft.VisualStudio.Imaging.Interop;
using System;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// The visitor receives a node and an int index and returns a bool; the code that invokes it
    /// decides what the index and the result mean.
    /// </summary>
    public delegate bool LegacyNodeVisitorFunction<TNode>(TNode data, int dataIndex) where TNode : ILegacyTreeNodeViewModel;

    public interface ILegacyTreeNodeViewModel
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
        bool Expandable { get; }
        ImageMoniker ExpandedIcon { get; }
        ILegacyTreeNodeViewModel Parent { get; set; }
        IReadOnlyItemCollection ChildrenAutoLoad { get; }
        IReadOnlyItemCollection ChildrenNoAutoLoad { get; }
        IReadOnlyItemCollection ChildrenVerifyLoaded { get; }
        ILegacyTreeViewViewModel Tree { get; set; }
        void NotifyChildrenChanged();
    }

    /// <summary>
    /// TNode must be the implementing node type, so Parent and the children come back as TNode.
    /// Each new member hides its untyped counterpart, and both must be implemented.
    /// </summary>
    public interface ILegacyTreeNodeViewModel<TNode>
        : IItemViewModel<TNode>,
          ILegacyTreeNodeViewModel,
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
        where TNode : ILegacyTreeNodeViewModel<TNode>
    {
        new ILegacyTreeViewViewModel<TNode> Tree { get; set; }
        new TNode Parent { get; set; }
        new IReadOnlyItemCollection<TNode> ChildrenAutoLoad { get; }
        new IReadOnlyItemCollection<TNode> ChildrenNoAutoLoad { get; }
        new IReadOnlyItemCollection<TNode> ChildrenVerifyLoaded { get; }
    }
}
