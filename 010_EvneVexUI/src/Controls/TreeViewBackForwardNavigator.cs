/*
 * Keeps a browser-style back and forward history of single-node selections in a tree view. The
 * tree reports each selection change through OnSelectedItemsChanged, which pushes the prior
 * selection onto the back stack and empties the forward stack. NavigateBack and NavigateForwards
 * move the current node onto the opposite stack, pop the target and hand it to the navigation
 * callback. A pending flag makes the next single-item selection change skip recording, so moving
 * through history does not rewrite it. Each push subscribes the node to Disposed and each pop
 * detaches it, so a disposed node can be dropped from history.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace EvneVex.UI.Controls
{
    public class TreeViewBackForwardNavigator<TNode> where TNode : ITreeNodeViewModel<TNode>
    {
        public TreeViewBackForwardNavigator(Action<TNode> navigationFunction)
        {
            // A null callback is rejected here, so the navigate methods can invoke it without a
            // check.
            NavigationFunction = navigationFunction ?? throw new System.ArgumentNullException(nameof(navigationFunction));
        }

        /// <summary>
        /// The top of each stack is the most recent entry, the one the next navigation in that
        /// direction reaches.
        /// </summary>
        private Stack<TNode> BackwardNodes { get; set; } = new Stack<TNode>();

        private Stack<TNode> ForwardNodes { get; set; } = new Stack<TNode>();

        /// <summary>
        /// The last node seen as the sole selection; it is the entry pushed onto a stack on the
        /// next move or new selection.
        /// </summary>
        private TNode PreviouslySelectedNode { get; set; }
        private bool IsNavigationPending { get; set; }

        public bool CanNavigateBack => BackwardNodes.Any();
        public bool CanNavigateForwards => ForwardNodes.Any();

        private Action<TNode> NavigationFunction { get; }


        /// <summary>
        /// Navigate to the previously viewed object.
        /// </summary>
        public void NavigateBack()
        {
            if (BackwardNodes.Any())
            {
                // Set before the callback runs so that, if the callback changes the selection,
                // OnSelectedItemsChanged treats that change as navigation and not as a new branch
                // of history.
                IsNavigationPending = true;

                if (PreviouslySelectedNode != null)
                {
                    // Subscribing while the node waits in the forward stack lets a later disposal
                    // purge it from history.
                    PreviouslySelectedNode.Disposed += OnNodeDisposed;
                    ForwardNodes.Push(PreviouslySelectedNode);
                }

                var previousNode = BackwardNodes.Pop();
                // The popped node is no longer held in history, so its disposal handler is
                // detached.
                previousNode.Disposed -= OnNodeDisposed;
                NavigationFunction(previousNode);
            }
        }


        /// <summary>
        /// Navigate to the object that was viewed just before we navigated back.
        /// </summary>
        public void NavigateForwards()
        {
            if (ForwardNodes.Any())
            {
                IsNavigationPending = true;

                if (PreviouslySelectedNode != null)
                {
                    PreviouslySelectedNode.Disposed += OnNodeDisposed;
                    BackwardNodes.Push(PreviouslySelectedNode);
                }

                var nextNode = ForwardNodes.Pop();
                nextNode.Disposed -= OnNodeDisposed;
                NavigationFunction(nextNode);
            }
        }


        private void OnNodeDisposed(object sender, EventArgs e)
        {
            var node = (TNode)sender;
            node.Disposed -= OnNodeDisposed;

            if (ForwardNodes.Contains(node))
            {
                ForwardNodes = RebuildStackForRemovedNode(node, ForwardNodes);
            }

            if (BackwardNodes.Contains(node))
            {
                BackwardNodes = RebuildStackForRemovedNode(node, BackwardNodes);
            }
        }


        private static Stack<TNode> RebuildStackForRemovedNode(TNode node, Stack<TNode> stack)
        {
            var newStack = new Stack<TNode>();
            // Stack enumeration yields the top first; Reverse gives bottom-to-top order, so
            // pushing the survivors rebuilds the original order.
            var stackList = stack
                .Reverse()
                .Where(n => !ReferenceEquals(n, node));
            foreach (TNode stackNode in stackList)
            {
                // A node equal to the current top is skipped, collapsing neighbours made adjacent
                // by the removal: bottom-to-top A, X, A, B with X disposed becomes A, B rather
                // than A, A, B.
                if ((!newStack.Any()) || !ReferenceEquals(stackNode, newStack.Peek()))
                {
                    newStack.Push(stackNode);
                }
            }

            // Peek at the resulting stack to see if the node we'll be 'navigating back to' (the node at the top of the
            // stack) is actually the node that is currently selected. If so, pop since we haven't really navigated. 
            // This could happen if the user has taken an action that has left the back stack with we've actually 
            // teleported (such as selecting a different node).
            if (newStack.Any() &&
                (node.Tree.SelectedItems.Count == 1) &&
                ReferenceEquals(node.Tree.SelectedItem, newStack.Peek()))
            {
                newStack.Pop();
            }

            return newStack;
        }


        public void OnSelectedItemsChanged(ITreeViewViewModel<TNode> treeView)
        {
            // Empty and multi-item selections neither record history nor change the previously
            // selected node.
            if (treeView.SelectedItems.Count == 1)
            {
                if (IsNavigationPending)
                {
                    IsNavigationPending = false;
                }
                else
                {
                    var selectedItem = treeView.SelectedItem;
                    // Reselecting the same node leaves both stacks untouched; only a different
                    // node records history.
                    if ((selectedItem == null) || (selectedItem.Equals(PreviouslySelectedNode) == false))
                    {
                        if (PreviouslySelectedNode != null)
                        {
                            selectedItem = PreviouslySelectedNode;
                            selectedItem.Disposed += OnNodeDisposed;
                            BackwardNodes.Push(PreviouslySelectedNode);
                        }

                        // A fresh selection starts a new branch, so forward entries are discarded
                        // after their handlers are detached.
                        foreach (var forwardNode in ForwardNodes)
                        {
                            forwardNode.Disposed -= OnNodeDisposed;
                        }
                        ForwardNodes.Clear();
                    }
                }

                // This also runs after a navigation, so the navigated-to node becomes the entry
                // pushed by the next move.
                PreviouslySelectedNode = treeView.SelectedItem;
            }
        }


        /// <summary>
        /// Clears all maintained data.
        /// </summary>
        public void Reset()
        {
            foreach (var node in ForwardNodes)
            {
                node.Disposed -= OnNodeDisposed;
            }
            ForwardNodes.Clear();


            foreach (var node in BackwardNodes)
            {
                node.Disposed -= OnNodeDisposed;
            }
            BackwardNodes.Clear();

            PreviouslySelectedNode = default(TNode);
        }


        /// <summary>
        /// The Conditional attribute removes calls unless DEBUG is defined; each stack is printed
        /// top first by label text.
        /// </summary>
        [Conditional("DEBUG")]
        private void DumpStacks()
        {
            Debug.WriteLine("Backward Nodes");
            foreach (var node in BackwardNodes.Select(n => n.GetLabelText()))
            {
                Debug.WriteLine(node);
            }

            Debug.WriteLine("Forward Nodes");
            foreach (var node in ForwardNodes.Select(n => n.GetLabelText()))
            {
                Debug.WriteLine(node);
            }
        }


    }
}
