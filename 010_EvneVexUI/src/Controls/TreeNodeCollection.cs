using System.Collections;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// An observable collection of tree nodes that manage the parent-child relationship in the tree
    /// view.
    /// </summary>
    /// <typeparam name="TNode">Type of the view model used by the nodes in the collection.</typeparam>
    public class TreeNodeCollection<TNode> : ItemCollection<TNode>
        where TNode : ITreeNodeViewModel<TNode>
    {
        /// <summary>
        /// Instantiates a new object.
        /// </summary>
        /// <param name="parentNode">The parent node for this collection.</param>
        /// <param name="viewCreator">Callback to obtain the view for the collection.</param>
        public TreeNodeCollection(
                TreeNodeViewModel<TNode> parentNode,
                System.Func<IList, ICollectionView> viewCreator)
            : base(parentNode.Tree, viewCreator)
        {
            ParentNode = parentNode;
        }


        /// <summary>
        /// Gets the node that owns this collection.
        /// </summary>
        private TreeNodeViewModel<TNode> ParentNode { get; }


        /// <summary>
        /// Append the specified item to the list.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <returns>Index of the added item</returns>
        public override int Add(TNode item)
        {
            // The parent is assigned before the load so that the item belongs to this node when it
            // is inserted.
            item.Parent = (TNode)(object)ParentNode;

            // Loads children first so that a pending reload does not discard or reorder the item
            // just added; only non-tentative items not matching a model are removed.
            ParentNode.EnsureChildrenAreLoaded();

            return base.Add(item);
        }


        /// <summary>
        /// Insert the specified item into the list at the specified position.
        /// </summary>
        /// <param name="index">Position in which to put the new item.</param>
        /// <param name="item">The item to add.</param>
        public override void Insert(int index, TNode item)
        {
            // Loading happens before the insert, so the index refers to the collection after
            // children are loaded.
            item.Parent = (TNode)(object)ParentNode;

            ParentNode.EnsureChildrenAreLoaded();

            base.Insert(index, item);
        }
    }
}
