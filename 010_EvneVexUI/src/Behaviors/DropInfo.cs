/*
 * Works out, for one drag event over a possible drop target, where a drop would land. It finds the
 * target element, the ScrollViewer for auto-scrolling, the item container under the pointer, the
 * collection and index to insert at, and whether the pointer is before, after or on that item. The
 * constructor computes everything and returns early in several cases: outside a tab strip, a
 * target that is not an ItemsControl, an empty list, or positional drop turned off. In those cases
 * the later properties keep their defaults. Effects, DestinationText, Handled and
 * DropTargetAdorner stay settable for whoever handles the drop. IsSameDragDropContextAsSource
 * compares the context strings attached to source and target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using EvneVex.UI.Controls;
using EvneVex.UI.Extensions;
using Microsoft;

namespace EvneVex.UI.Behaviors
{
    public class DropInfo : IDropInfo
    {
        public DropInfo(object sender, DragEventArgs e, IDragInfo dragInfo)
        {
            // Handled starts as true.
            this.Handled = true;
            this.Data = e.Data;
            this.KeyStates = DragDropManager.FromWindowsKeyStates(e.KeyStates);
            this.DragInfo = dragInfo;
            this.VisualTarget = sender as UIElement;

            // For a TabControl, the viewer that wraps the tab strip is used rather than the first
            // ScrollViewer found below the control, which need not contain the tabs.
            if (this.VisualTarget is TabControl)
            {
                var tabPanel = this.VisualTarget.FirstDescendantOfType<TabPanel>();
                this.TargetScrollViewer = tabPanel?.FirstAncestorOfType<ScrollViewer>();
            }
            else
            {
                this.TargetScrollViewer = this.VisualTarget?.FirstDescendantOfType<ScrollViewer>();
            }
            // With no UIElement target, scrolling defaults to both directions; otherwise the
            // target's attached setting is used.
            this.TargetScrollingMode = this.VisualTarget == null ? DragDropScrollingMode.Both : DragDropManager.GetDropScrollingMode(this.VisualTarget);

            this.DropPosition = e.GetPosition(this.VisualTarget);

            // If dropping in a tabcontrol, disallow if it isn't in the tab item strip itself.
            if (this.VisualTarget is TabControl tc && !HitTestUtilities.HitTestForType<TabPanel>(this.VisualTarget, this.DropPosition))
            {
                // A drop outside the tab strip leaves VisualTargetItem, TargetCollection and the
                // position fields unset.
                return;
            }

            ItemsControl listView = this.VisualTarget as ItemsControl;
            if (listView == null)
            {
                // Drop target is dropping onto some other drop target, not onto a drag target item
                this.VisualTargetItem = this.VisualTarget;
                // Any non-ItemsControl target is its own target item; RelativeDropPosition and the
                // Allow flags stay at their defaults.
                return;
            }

            this.TargetGroup = listView.FindGroup(this.DropPosition);
            this.VisualTargetOrientation = listView.GetItemsPanelOrientation();
            // The first lookup needs an exact hit on an item; only that case counts as dropping on
            // a specific item.
            UIElement targetItemContainer = listView.GetItemContainerAt(this.DropPosition);
            bool isDroppingOnSpecificItem = targetItemContainer != null;
            if (targetItemContainer == null)
            {
                // The second lookup searches by position along the panel's orientation, so a
                // pointer beside the items still finds a neighbour.
                targetItemContainer = listView.GetItemContainerAt(this.DropPosition, this.VisualTargetOrientation);
                if (targetItemContainer == null)
                {
                    // In a bottom-level group with no container under the pointer, the container
                    // of the group's first item is used.
                    if (this.TargetGroup?.IsBottomLevel ?? false)
                    {
                        var item = this.TargetGroup.Items.FirstOrDefault();
                        if (item != null)
                        {
                            targetItemContainer = listView.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                        }
                    }
                }
            }

            if (targetItemContainer == null)
            {
                // Drop target item not found, so assume dropping on an empty list
                this.TargetCollection = listView.ItemsSource;
                if (this.TargetCollection == null)
                {
                    this.TargetCollection = listView.Items;
                }

                // Using the item count as the index appends at the end: 0 for an empty list, 5 for
                // a list of 5.
                this.TargetItemIndex = listView.Items.Count;
                return;
            }

            // Found the drop target item, return it.
            // Actually, get its parent, which may be a different ItemsControl than we expect if the items
            // are grouped or if VisualTarget is not an ItemsControl.
            this.ItemParent = ItemsControl.ItemsControlFromItemContainer(targetItemContainer);
            // The orientation is re-read from the owning control, because a nested or grouped
            // panel can lay out differently from the outer one.
            this.VisualTargetOrientation = this.ItemParent.GetItemsPanelOrientation();
            this.TargetItemIndex = this.ItemParent.ItemContainerGenerator.IndexFromContainer(targetItemContainer);
            this.TargetCollection = this.ItemParent.ItemsSource;
            if (this.TargetCollection == null)
            {
                this.TargetCollection = this.ItemParent.Items;
            }

            {
                // VisualTargetItem and TargetItem are set only on a direct hit or for tree items.
                // A nearest-neighbour match gives an index and collection but no target item.
                if (isDroppingOnSpecificItem || targetItemContainer is TreeViewItem)
                {
                    this.VisualTargetItem = targetItemContainer;
                    this.TargetItem = this.ItemParent.ItemContainerGenerator.ItemFromContainer(targetItemContainer);
                }
            }

            // Falls back to TargetItemIndex when the target is not a EvneVexTreeViewItem.
            this.TargetItemIndexForEvneVexTreeView = (this.VisualTargetItem as EvneVexTreeViewItem)?.TreeNode.GetCollectionIndex() ?? this.TargetItemIndex;

            // The attached Allow settings are read from the item when there is one; otherwise they
            // come from the target.
            var visualElementForOrientation = this.VisualTargetItem ?? this.VisualTarget;
            this.AllowDirectDrop = DragDropManager.GetAllowDirectDrop(visualElementForOrientation);
            this.AllowPositionalDrop = DragDropManager.GetAllowPositionalDrop(visualElementForOrientation);

            if (!this.AllowPositionalDrop)
            {
                // With positional drop off, every drop counts as onto the item.
                this.RelativeDropPosition = RelativeDropPosition.Center;
                return;
            }

            // Determine specific drop location
            if (this.VisualTargetOrientation == System.Windows.Controls.Orientation.Vertical)
            {
                // For an expanded tree item with children, only the header is measured, because
                // RenderSize also covers the child rows below it.
                bool isExpandedTreeViewItem = (targetItemContainer as TreeViewItem)?.HasHeader == true
                    && ((TreeViewItem)targetItemContainer).HasItems
                    && ((TreeViewItem)targetItemContainer).IsExpanded;
                Size itemSize = isExpandedTreeViewItem
                    ? ((TreeViewItem)targetItemContainer).GetHeaderSize()
                    : targetItemContainer.RenderSize;
                double y = e.GetPosition(targetItemContainer).Y;
                double itemHeight = itemSize.Height;
                Debug.Assert(itemHeight > 0);
                if (this.AllowDirectDrop)
                {
                    // These bands are the top and bottom quarters. For height 40: y below 10 gives
                    // Before, y above 30 gives After, and 10 to 30 gives Center.
                    var topThird = itemHeight / 4;
                    var bottomThird = itemHeight * 3 / 4;
                    if (y < topThird)
                    {
                        this.RelativeDropPosition = RelativeDropPosition.Before;
                    }
                    else if (y > bottomThird)
                    {
                        this.RelativeDropPosition = RelativeDropPosition.After;
                    }
                    else
                    {
                        this.RelativeDropPosition = RelativeDropPosition.Center;
                    }
                }
                else
                {
                    // Without direct drop the item is split in halves. For height 40: y = 19 gives
                    // Before and y = 20 gives After.
                    if (y < itemHeight / 2)
                    {
                        this.RelativeDropPosition = RelativeDropPosition.Before;
                    }
                    else
                    {
                        this.RelativeDropPosition = RelativeDropPosition.After;
                    }
                }

                if (this.RelativeDropPosition == RelativeDropPosition.After)
                {
                    if (isExpandedTreeViewItem)
                    {
                        // Dropping after the header of an expanded item is redirected to before
                        // its first child. The target collection becomes the item's own children
                        // at index 0, and TargetItem is null if the first child has no container.
                        this.VisualTargetItem = ((TreeViewItem)targetItemContainer).ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
                        this.TargetItem = this.VisualTargetItem != null
                            ? ((ItemsControl)targetItemContainer).ItemContainerGenerator.ItemFromContainer(this.VisualTargetItem)
                            : null;

                        this.TargetCollection = ((ItemsControl)targetItemContainer).ItemsSource;
                        if (this.TargetCollection == null)
                        {
                            this.TargetCollection = ((ItemsControl)targetItemContainer).Items;
                        }

                        this.TargetItemIndex = 0;

                        this.RelativeDropPosition = RelativeDropPosition.Before;
                        return;
                    }

                    // For an expanded EvneVexTreeViewItem with visible children, the drop becomes
                    // Before at index 0. VisualTargetItem, TargetItem and TargetCollection stay
                    // those of the item itself.
                    if (this.VisualTargetItem is EvneVexTreeViewItem fgTreeViewItem &&
                        fgTreeViewItem.TreeNode.ChildNodes.Any(n => n.IsVisible) &&
                        fgTreeViewItem.TreeNode.IsExpanded)
                    {
                        this.TargetItemIndex = 0;
                        this.RelativeDropPosition = RelativeDropPosition.Before;
                        return;
                    }
                }
            }
            else
            {
                // In horizontal layout the same rules apply along x, using the container's full
                // RenderSize width with no header special case.
                double x = e.GetPosition(targetItemContainer).X;
                double itemWidth = targetItemContainer.RenderSize.Width;
                Debug.Assert(itemWidth > 0);
                if (this.AllowDirectDrop)
                {
                    var leftThird = itemWidth / 4;
                    var rightThird = itemWidth * 3 / 4;
                    if (x < leftThird)
                    {
                        this.RelativeDropPosition = RelativeDropPosition.Before;
                    }
                    else if (x > rightThird)
                    {
                        this.RelativeDropPosition = RelativeDropPosition.After;
                    }
                    else
                    {
                        this.RelativeDropPosition = RelativeDropPosition.Center;
                    }
                }
                else
                {
                    if (x < itemWidth / 2)
                    {
                        this.RelativeDropPosition = RelativeDropPosition.Before;
                    }
                    else
                    {
                        this.RelativeDropPosition = RelativeDropPosition.After;
                    }
                }
            }
        }

        private ItemsControl ItemParent { get; }
        internal bool AllowDirectDrop { get; }
        internal bool AllowPositionalDrop { get; }
        internal Point DropPosition { get; }
        /// <summary>
        /// The adorner Type to show for this drop; it is settable so a drop handler can choose it.
        /// </summary>
        internal Type DropTargetAdorner { get; set; }
        internal IEnumerable TargetCollection { get; }
        internal CollectionViewGroup TargetGroup { get; }
        internal ScrollViewer TargetScrollViewer { get; }
        internal DragDropScrollingMode TargetScrollingMode { get; }
        internal UIElement VisualTarget { get; }
        internal UIElement VisualTargetItem { get; }
        internal Orientation VisualTargetOrientation { get; }

        internal bool IsSameDragDropContextAsSource
        {
            get
            {
                // The context check passes whenever the source, the target or the source's context
                // string is missing.
                if (this.DragInfo?.DragSource == null)
                {
                    return true;
                }

                if (this.VisualTarget == null)
                {
                    return true;
                }

                var sourceDragDropContext = DragDropManager.GetDragDropContext(this.DragInfo.DragSource);
                if (string.IsNullOrEmpty(sourceDragDropContext))
                {
                    return true;
                }

                var targetDragDropContext = DragDropManager.GetDragDropContext(this.VisualTarget);
                // Otherwise the strings must match exactly, so a target with no context fails
                // against a source that has one.
                return sourceDragDropContext.Equals(targetDragDropContext);
            }
        }

        public IDataObject Data { get; }

        public string DestinationText { get; set; }

        public IDragInfo DragInfo { get; }

        public EvneVexDragDropEffects Effects { get; set; }

        public bool Handled { get; set; }

        public RelativeDropPosition RelativeDropPosition { get; }

        public EvneVexDragDropKeyStates KeyStates { get; }

        public int TargetItemIndex { get; }

        public int TargetItemIndexForEvneVexTreeView { get; }

        public object TargetItem { get; }
    }

}
