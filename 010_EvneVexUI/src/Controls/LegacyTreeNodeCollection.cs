using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Customized collection for treeview nodes so that the Parent property can be set appropriately when adding child items.
    /// </summary>
    /// <typeparam name="TNode">Type of child node key that this collection stores.</typeparam>
    public class LegacyTreeNodeCollection<TNode> : ItemCollection<TNode>
        where TNode : ILegacyTreeNodeViewModel<TNode>
					
	{
        /// <summary>
        /// Every node added through this collection gets parentNode as its parent, and the base
        /// collection uses parentNode's tree.
        /// </summary>
        public LegacyTreeNodeCollection(LegacyTreeNodeViewModel<TNode> parentNode,
            Func<IList, ICollectionView> viewCreator) : base(parentNode.Tree, viewCreator)
        {
            ParentNode = parentNode;
        }

        private LegacyTreeNodeViewModel<TNode> ParentNode { get; }

        public override int Add(TNode item)
        {
            // The base implementation calls the protected method that adds to the list, so set the parent node before that.
            item.Parent = (TNode)(object)ParentNode;

            // Also need to tell the parent that since it's the one calling system.collections.objectmodel.collection<t>.add with its 'innerlist'
            ParentNode.EnsureChildrenAreLoaded();

            // Loading runs before the add, so a pending load cannot remove the new item for having
            // no matching child model. Loading adds its own nodes through this method, but the
            // up-to-date flag is set first, so that inner call returns at once.
            return base.Add(item);
        }

        public override void Insert(int index, TNode item)
        {
            // The base implementation calls the protected method that inserts into the list, so set the parent node before that.
            item.Parent = (TNode)(object)ParentNode;

            // Also need to tell the parent that since it's the one calling system.collections.objectmodel.collection<t>.insert with its 'innerlist'
            ParentNode.EnsureChildrenAreLoaded();

            // Same order as Add, so the index is applied to the list as it stands after any
            // pending load.
            base.Insert(index, item);
        }

    }
}
