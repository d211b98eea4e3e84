namespace EvneVex.UI.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft;

    /// <summary>
    /// A TreeNodeViewModel that adds its children immediately upon construction, instead of delaying until expanded and requested.
    /// </summary>
    /// <remarks>
    /// Add one or more children to this node at creation.
    /// However, it is subclassable, so you should be able to rig-up wrappers that add the children when requested instead.
    /// </remarks>
    public class ImmediateAddTreeNodeViewModel : ImmediateAddTreeNodeViewModel<ImmediateAddTreeNodeViewModel>
    {
        /// <summary>
        /// Constructs a new root node for a tree that is a direct descendant.
        /// </summary>
        /// <param name="tree">Tree model that owns this node.</param>
        /// <param name="label">Specifies the set of texts that describe the node to be created.</param>
        /// <param name="isTentativeNewEntry">Specifies whether this node is a "tentative new entry" used in "Add New" scenarios.</param>
        public ImmediateAddTreeNodeViewModel(ITreeViewViewModel<ImmediateAddTreeNodeViewModel> tree, string label, bool isTentativeNewEntry = false) : base(tree, null, label, isTentativeNewEntry)
        {
        }

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="parent">Parent node for this node.</param>
        /// <param name="label">Specifies the set of texts that describe the node to be created.</param>
        /// <param name="isTentativeNewEntry">Specifies whether this node is a "tentative new entry" used in "Add New" scenarios.</param>
        public ImmediateAddTreeNodeViewModel(ImmediateAddTreeNodeViewModel parent, string label, bool isTentativeNewEntry = false) : base(parent.Tree, parent, label, isTentativeNewEntry)
        {
        }
    }

    /// <summary>
    /// A TreeNodeViewModel that adds its children immediately upon construction, instead of delaying until expanded and requested.
    /// </summary>
    /// <typeparam name="TNode">The type that implements ITreeNodeViewModel</typeparam>
    /// <remarks>
    /// Add one or more children to this node at creation.
    /// However, it is subclassable, so you should be able to rig-up wrappers that add the children when requested instead.
    /// </remarks>
    public abstract class ImmediateAddTreeNodeViewModel<TNode> : TreeNodeViewModel<TNode>
        where TNode : class, ITreeNodeViewModel<TNode>
    {
        /// <summary>
        /// The only store of children. Children and GetChildModels both expose this list directly,
        /// so every change must go through the methods below so that NotifyChildrenChanged is
        /// raised.
        /// </summary>
        private List<TNode> InternalChildren { get; } = new List<TNode>();

        /// <summary>
        /// Constructs an instance of this class.
        /// </summary>
        /// <param name="tree">Tree that owns this node.</param>
        /// <param name="parent">Parent node for this node, or null if it is a direct descendant of the tree.</param>
        /// <param name="label">Specifies the set of texts that describe the node to be created.</param>
        /// <param name="isTentativeNewEntry">Specifies whether this node is a "tentative new entry" used in "Add New" scenarios.</param>
        protected ImmediateAddTreeNodeViewModel(ITreeViewViewModel<TNode> tree, TNode parent, string label, bool isTentativeNewEntry = false) : base(tree, parent, isTentativeNewEntry)
        {
            // The label is fixed at construction. LabelText has no setter.
            this.LabelText = label;
        }

        private string LabelText { get; }

        /// <summary>
        /// Virtual method to return the label of this node as a string
        /// </summary>
        public override string GetLabelText()
        {
            // Always the text given to the constructor.
            return this.LabelText;
        }

        /// <summary>
        /// The child nodes of this node.
        /// </summary>
        public IReadOnlyCollection<TNode> Children => this.InternalChildren;

        /// <summary>
        /// Adds a child node and if applicable, updates the UI accordingly.
        /// </summary>
        /// <typeparam name="TChild">Type of the child node. Note that this type must derive from TNode.</typeparam>
        /// <param name="child">The child node to add.</param>
        /// <returns>The child node that was added, in the case that more operations need to be performed on it.</returns>
        public TChild AddChild<TChild>(TChild child) where TChild : TNode {
            // The child's label is initialized before the child appears in Children. The
            // notification comes last, so observers see the updated list.
            child.InitializeLabel();
            this.InternalChildren.Add(child);
            this.NotifyChildrenChanged();
            return child;
        }

        /// <summary>
        /// Adds a range of child nodes and if applicable, updates the UI accordingly.
        /// </summary>
        /// <param name="children">The child nodes to add.</param>
        public void AddChildRange(IEnumerable<TNode> children)
        {
            // Requires.NotNull throws ArgumentNullException before any child is touched.
            Requires.NotNull(children, nameof(children));

            // children is enumerated twice, here and in AddRange, so it should be a materialized
            // collection. A sequence that creates new nodes on each pass would add nodes whose
            // labels were never initialized.
            foreach (var item in children)
            {
                item.InitializeLabel();
            }

            // If InitializeLabel throws partway through, nothing is added, but the earlier items
            // stay initialized.
            this.InternalChildren.AddRange(children);
            this.NotifyChildrenChanged();
        }

        /// <summary>
        /// Clears this node's children and if applicable, updates the UI accordingly.
        /// </summary>
        public void ClearChildren()
        {
            // Notifies even when the list was already empty.
            this.InternalChildren.Clear();
            this.NotifyChildrenChanged();
        }

        /// <summary>
        /// Inserts child node into the child node collection and and applicable, updates the UI accordingly.
        /// </summary>
        /// <param name="index">Zero based index at which the node should be inserted.</param>
        /// <param name="child">The child to insert.</param>
        /// <returns>The child node that was added, in the case that more operations need to be performed on it.</returns>
        public TChild InsertChild<TChild>(int index, TChild child) where TChild : TNode
        {
            // The label is initialized before the index is checked, so an out-of-range index still
            // leaves the child initialized.
            child.InitializeLabel();
            // Valid index is 0 through Count, where Count appends. Anything else throws
            // ArgumentOutOfRangeException before any notification.
            this.InternalChildren.Insert(index, child);
            this.NotifyChildrenChanged();
            return child;
        }

        /// <summary>
        /// Inserts a range of child nodes and if applicable, updates the UI accordingly.
        /// </summary>
        /// <param name="index">Zero based index at which the sequence should be inserted.</param>
        /// <param name="children">The child nodes to insert in the children collection.</param>
        public void InsertChildRange(int index, IEnumerable<TNode> children)
        {
            Requires.NotNull(children, nameof(children));

            foreach (var item in children)
            {
                item.InitializeLabel();
            }

            // Same double enumeration and index rules as AddChildRange and InsertChild.
            this.InternalChildren.InsertRange(index, children);
            this.NotifyChildrenChanged();
        }

        /// <summary>
        /// Removes the node from the child node collection and, if applicable, updates the UI accordingly.
        /// </summary>
        /// <param name="match">The Predicate method to evaluate each child for removal.</param>
        /// <returns>The number of children removed.</returns>
        public int RemoveChild(System.Predicate<TNode> match)
        {
            // Removes every match, not just the first. Notifies even when nothing was removed. A
            // null match makes List.RemoveAll throw ArgumentNullException.
            var removed = this.InternalChildren.RemoveAll(match);
            this.NotifyChildrenChanged();
            return removed;
        }

        /// <summary>
        /// Removes the node from the child node collection and, if applicable, updates the UI accordingly.
        /// </summary>
        /// <param name="child">The child node to remove.</param>
        /// <returns>True if the child was successfully removed. False if the child was not found in the collection.</returns>
        public bool RemoveChild(TNode child)
        {
            // Removes only the first occurrence, using TNode's default equality. Notifies whether
            // or not anything was removed.
            var removed = this.InternalChildren.Remove(child);
            this.NotifyChildrenChanged();
            return removed;
        }

        /// <summary>
        /// Removes the node at the specified location from the child node collection and updates the UI.
        /// </summary>
        /// <param name="index">Zero based index at which the node should be removed.</param>
        public void RemoveChildAt(int index)
        {
            // index must be 0 through Count - 1, or ArgumentOutOfRangeException is thrown before
            // the notification.
            this.InternalChildren.RemoveAt(index);
            this.NotifyChildrenChanged();
        }

        /// <summary>
        /// Gets the child models of this node.
        /// </summary>
        protected override IEnumerable<object> GetChildModels()
        {
            // This is the live list, not a copy, so the base class sees later changes as they
            // happen.
            return this.InternalChildren;
        }

        /// <summary>
        /// Gets whether this node has children.
        /// </summary>
        protected override bool IsExpandableCore => this.Children.Any();
    }
}
