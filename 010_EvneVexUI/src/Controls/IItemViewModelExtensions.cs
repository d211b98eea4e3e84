namespace EvneVex.UI.Controls
{
    using System.Linq;
    using EvneVex.Utility;

    /// <summary>
    /// Defines extension methods for the IItemViewModel interface (and implementers).
    /// </summary>
    public static class IItemViewModelExtensions
    {
        /// <summary>
        /// Gets the index of the item in its ItemsControl or ParentItems.
        /// </summary>
        /// <param name="item">The item whose index is to be found.</param>
        public static int GetIndex(this IItemViewModel item)
        {
            // A tree node belongs to its parent's loaded children, or to the tree's top-level
            // Items when it has no parent. Other items belong to their ItemsControl's Items.
            var treeNode = item as ITreeNodeViewModel;
            // Matching is by reference, so an item that is equal in value to a sibling still gets
            // its own position.
            return ((treeNode == null) ? item.ItemsControl.Items : (treeNode.Parent?.ChildrenVerifyLoaded ?? treeNode.Tree.Items))
                .Cast<IItemViewModel>()
                .IndexOf(item, (a, b) => ReferenceEquals(a, b));
        }

        /// <summary>
        /// Gets the list of items in which this item is a member.
        /// </summary>
        /// <remarks>
        /// This is usually the ItemsControl item's Items collection, but for a TreeNode it's either the Tree's Items or the Parent's
        /// ChildrenVerifyLoaded collection (unless item itself is currently inhibiting the loading of children).
        /// </remarks>
        public static IReadOnlyItemCollection ParentItems(this IItemViewModel item)
        {
            var treeNode = item as ITreeNodeViewModel;
            // Chooses the collection the same way as GetIndex, so an index from GetIndex refers to
            // this collection.
            return (treeNode == null) ? item.ItemsControl.Items : (treeNode.Parent?.ChildrenVerifyLoaded ?? treeNode.Tree.Items);
        }
    }
}
