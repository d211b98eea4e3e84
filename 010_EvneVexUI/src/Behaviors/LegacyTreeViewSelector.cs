/*
 * Lets a view model drive selection in a TreeView whose items are legacy tree node view models.
 * Once attached, a change-selection connector passes each request to SetSelectionByItem. That
 * method selects a single node by expanding its parent and walking generated containers from the
 * root down, or clears the selection for an empty request. Selection is single only, and the
 * SelectedItems list may be bound once but not swapped for another list.
 */
using EvneVex.UI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class LegacyTreeViewSelector
    {
        public static readonly DependencyProperty ChangeSelectionConnectorProperty =
            DependencyProperty.RegisterAttached(
                "ChangeSelectionConnector",
                typeof(ChangeSelectionActionConnector),
                typeof(LegacyTreeViewSelector),
                new FrameworkPropertyMetadata(OnChangeSelectionConnectorChanged));

        public static ChangeSelectionActionConnector GetChangeSelectionConnector(TreeView treeView)
        {
            return (ChangeSelectionActionConnector)treeView.GetValue(ChangeSelectionConnectorProperty);
        }

        public static void SetChangeSelectionConnector(TreeView treeView, ChangeSelectionActionConnector value)
        {
            treeView.SetValue(ChangeSelectionConnectorProperty, value);
        }

        private static void OnChangeSelectionConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws for a target that is not a TreeView, before any connector is
            // touched.
            var tree = (TreeView)target;
            if (e.OldValue is ChangeSelectionActionConnector oldConnector)
            {
                oldConnector.SetExecuteHandler(null);
            }
            if (e.NewValue is ChangeSelectionActionConnector newConnector)
            {
                newConnector.SetExecuteHandler((ChangeSelectionConnectorActionArgs args) =>
                {
                    // Copies the request's items into a list so SetSelectionByItem can count them
                    // and read the single one.
                    SetSelectionByItem(tree, args.Items.Cast<object>().ToList());
                });
            }
        }

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItems",
                typeof(IList),
                typeof(LegacyTreeViewSelector),
                new FrameworkPropertyMetadata(OnSelectedItemsPropertyChanged));

        public static IList GetSelectedItems(TreeView treeView)
        {
            return (IList)treeView.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(TreeView treeView, IList value)
        {
            treeView.SetValue(SelectedItemsProperty, value);
        }

        private static void OnSelectedItemsPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Null to list and list to null are allowed, as is setting the same list again; only
            // replacing one non-null list with a different one throws.
            if (e.OldValue != null && e.NewValue != null && e.OldValue != e.NewValue)
            {
                throw new InvalidOperationException("Cannot change the SelectedItemsProperty directly after binding.");
            }
        }

        public static bool CanSelectMulipleInMode(TreeView treeView)
        {
            // Returns false whatever the tree's state.
            return false;
        }

        public static void RemoveItemFromSelection(TreeView treeView, object item)
        {
            // Clears only when the item is the current selection, since the tree holds at most one
            // selected item.
            if (treeView.SelectedItem == item)
            {
                ClearSelection(treeView);
            }
        }

        public static void SetSelectionByItem(TreeView treeView, IList<object> items)
        {
            // Exactly one item selects it, no items clears the selection, and two or more leave
            // the selection as it is.
            if (items.Count == 1)
            {
                if (items.Single() is ILegacyTreeNodeViewModel node)
                {
                    // A root node has no parent, so nothing needs expanding for it.
                    if (node.Parent != null)
                    {
                        node.Parent.IsExpanded = true;
                        // UpdateLayout makes the expanded parent generate its child containers
                        // now, so the container lookup below can find the node.
                        treeView.UpdateLayout();
                        node.BringIntoView();
                    }

                    var container = FindContainerForItem(treeView, node);
                    // The container can still be null if a node above the parent is collapsed; in
                    // that case the selection is left unchanged.
                    if (container != null)
                    {
                        container.IsSelected = true;
                    }
                }
            }
            else if (!items.Any())
            {
                ClearSelection(treeView);
            }
        }

        private static void ClearSelection(TreeView treeView)
        {
            if (treeView.SelectedItem is ILegacyTreeNodeViewModel selectedItem)
            {
                var container = FindContainerForItem(treeView, selectedItem);
                if (container != null)
                {
                    container.IsSelected = false;
                }
            }
        }

        private static TreeViewItem FindContainerForItem(TreeView treeView, ILegacyTreeNodeViewModel item)
        {
            var currentContainer = (ItemsControl)treeView;
            // Ancestors come out node first, so reversing gives root first. For node C under B
            // under root A, the tree yields A's container, A's container yields B's, and B's
            // yields C's.
            foreach (var ancestorNode in GetAncestorsAndSelf(item).Reverse())
            {
                // Returns null at any level whose container has not been generated, for example
                // under a collapsed node, and every later step then stays null.
                currentContainer = (ItemsControl)currentContainer?.ItemContainerGenerator.ContainerFromItem(ancestorNode);
            }
            return (TreeViewItem)currentContainer;
        }

        private static IEnumerable<ILegacyTreeNodeViewModel> GetAncestorsAndSelf(ILegacyTreeNodeViewModel node)
        {
            yield return node;
            var ancestor = node.Parent;
            while (ancestor != null)
            {
                yield return ancestor;
                ancestor = ancestor.Parent;
            }
        }
    }
}
