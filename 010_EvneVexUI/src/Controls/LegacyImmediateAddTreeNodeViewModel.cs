/*
 * Tree node view models that own their child list directly. Every mutation method edits the
 * private list and then raises NotifyChildrenChanged. GetChildModels and Children both expose that
 * same list to the base class and to callers. The non-generic class closes the generic type over
 * itself and adds two constructors: one for a root node with no parent, and one for a child node
 * that takes its tree from the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// An implementation of LegacyTreeNodeViewModel whose child items are added to it directly.
    /// </summary>
    public class LegacyImmediateAddTreeNodeViewModel : LegacyImmediateAddTreeNodeViewModel<LegacyImmediateAddTreeNodeViewModel>
    {
        public LegacyImmediateAddTreeNodeViewModel(ILegacyTreeViewViewModel<LegacyImmediateAddTreeNodeViewModel> tree, string label, bool isTentativeNewEntry = false)
            : base(tree, null, label, isTentativeNewEntry)
        {
        }

        /// <summary>
        /// The parent's Tree is read before the base constructor runs, so a null parent throws a
        /// NullReferenceException.
        /// </summary>
        public LegacyImmediateAddTreeNodeViewModel(LegacyImmediateAddTreeNodeViewModel parent, string label, bool isTentativeNewEntry = false)
            : base(parent.Tree, parent, label, isTentativeNewEntry)
        {
        }
    }

    /// <summary>
    /// An implementation of LegacyTreeNodeViewModel whose child items are added to it directly.
    /// </summary>
    public abstract class LegacyImmediateAddTreeNodeViewModel<TNode> : LegacyTreeNodeViewModel<TNode> where TNode : class, ILegacyTreeNodeViewModel<TNode>
    {
        List<TNode> InternalChildren { get; } = new List<TNode>();

        protected LegacyImmediateAddTreeNodeViewModel(ILegacyTreeViewViewModel<TNode> tree, TNode parent, string label, bool isTentativeNewEntry = false)
            : base(tree, parent, isTentativeNewEntry)
        {
            // The label is fixed at construction and has no setter, so GetLabelText always returns
            // this value.
            LabelText = label;
        }

        string LabelText { get; }

        public override string GetLabelText() => LabelText;

        public IReadOnlyCollection<TNode> Children => InternalChildren;

        #region Children manipulation

        public TChild AddChild<TChild>(TChild child) where TChild : TNode
        {
            InternalChildren.Add(child);
            NotifyChildrenChanged();
            return child;
        }

        public void AddChildRange (IEnumerable<TNode> children)
        {
            // A null range throws before the notification is raised, so the children stay
            // unchanged and unannounced.
            InternalChildren.AddRange(children);
            NotifyChildrenChanged();
        }

        public void ClearChildren ()
        {
            InternalChildren.Clear();
            NotifyChildrenChanged();
        }

        public TChild InsertChild<TChild>(int index, TChild child) where TChild : TNode
        {
            // An index outside 0..Count throws ArgumentOutOfRangeException before the notification
            // is raised.
            InternalChildren.Insert(index, child);
            NotifyChildrenChanged();
            return child;
        }

        public void InsertChildRange(int index, IEnumerable<TNode> children)
        {
            InternalChildren.InsertRange(index, children);
            NotifyChildrenChanged();
        }

        public int RemoveChild(Predicate<TNode> match)
        {
            // The notification is raised even when nothing matched; for example, children A, B, C
            // with a predicate matching B and C returns 2, and with no match returns 0.
            var count = InternalChildren.RemoveAll(match);
            NotifyChildrenChanged();
            return count;
        }

        public bool RemoveChild(TNode child)
        {
            // The notification is raised even when the child was not present and false is
            // returned.
            var result = InternalChildren.Remove(child);
            NotifyChildrenChanged();
            return result;
        }

        public void RemoveChildAt(int index)
        {
            InternalChildren.RemoveAt(index);
            NotifyChildrenChanged();
        }
        #endregion

        protected override IEnumerable<object> GetChildModels()
        {
            // The base class receives the live list, not a snapshot.
            return InternalChildren;
        }

        /// <summary>
        /// Expandable follows the list directly: it is true only while at least one child is held.
        /// </summary>
        public override bool Expandable => Children.Any();
    }
}
