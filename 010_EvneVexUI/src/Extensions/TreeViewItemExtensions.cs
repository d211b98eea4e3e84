using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvneVex.UI.Extensions
{
    /// <summary>
    /// Helpers for walking TreeViewItem containers by their owning ItemsControl or by the visual
    /// tree.
    /// </summary>
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// Gets a sequence of <see cref="TreeViewItem"/> containers for each ancestor of this <see cref="TreeViewItem"/>
        /// </summary>
        /// <param name="item">The <see cref="TreeViewItem"/> whose ancestors should be retrieved</param>
        /// <returns>A sequence of <see cref="TreeViewItem"/> containers for each ancestor of this <see cref="TreeViewItem"/></returns>
        public static IEnumerable<TreeViewItem> AncestorContainers(this TreeViewItem item)
        {
            var parent = item.ParentItemsControl();
            // Stops at the first parent that is not a TreeViewItem, usually the TreeView itself,
            // so the TreeView is never yielded.
            while (parent is TreeViewItem currentItem)
            {
                yield return currentItem;
                parent = currentItem.ParentItemsControl();
            }
        }

        /// <summary>
        /// Gets this <see cref="TreeViewItem"/> and a sequence of <see cref="TreeViewItem"/> containers for each ancestor of this <see cref="TreeViewItem"/>
        /// </summary>
        /// <param name="item">The <see cref="TreeViewItem"/> whose ancestors should be retrieved</param>
        /// <returns>A sequence of <see cref="TreeViewItem"/> containers for each ancestor of this <see cref="TreeViewItem"/></returns>
        public static IEnumerable<TreeViewItem> AncestorContainersAndSelf(this TreeViewItem item)
        {
            yield return item;
            foreach (var ancestor in item.AncestorContainers())
            {
                yield return ancestor;
            }
        }

        /// <summary>
        /// Gets this <see cref="TreeViewItem"/>'s parent <see cref="ItemsControl"/>.
        /// </summary>
        /// <param name="item">The <see cref="TreeViewItem"/> whose parent should be found.</param>
        /// <returns>The <see cref="ItemsControl"/> that is the parent of this <see cref="TreeViewItem"/>.</returns>
        public static ItemsControl ParentItemsControl(this TreeViewItem item) => ItemsControl.ItemsControlFromItemContainer(item);

        /// <summary>
        /// Gets a sequence of all <see cref="TreeViewItem"/> children of this <see cref="TreeViewItem"/>'s parent <see cref="ItemsControl"/>, excluding this <see cref="TreeViewItem"/>.
        /// </summary>
        /// <param name="item">The <see cref="TreeViewItem"/> whose siblings should be returned.</param>
        /// <returns>A sequence of <see cref="TreeViewItem"/> that contains all siblings of this <see cref="TreeViewItem"/>.</returns>
        public static IEnumerable<TreeViewItem> Siblings(this TreeViewItem item) => item.ParentItemsControl().GetAllItems<TreeViewItem>(false);

        /// <summary>
        /// Two items compare as siblings when they share the same owning ItemsControl. Two items
        /// with no owner (both null) also count as siblings.
        /// </summary>
        public static bool IsASiblingOf(this TreeViewItem item, TreeViewItem otherItem) => item.ParentItemsControl() == otherItem.ParentItemsControl();

        /// <summary>
        /// Gets the size of this <see cref="TreeViewItem"/> while discounting any expanded portions that might
        /// expand the bounds of its rendered size.
        /// </summary>
        /// <param name="item">The <see cref="TreeViewItem"/> whose height excluding any expansion element should be retrieved.</param>
        /// <returns>The height of this <see cref="TreeViewItem"/> excluding any expansion element.</returns>
        public static Size GetHeaderSize(this TreeViewItem item)
        {
            // A null item gives Size.Empty rather than throwing, so callers can pass an unresolved
            // container.
            if (item == null)
            {
                return Size.Empty;
            }

            FrameworkElement headerControl = item.GetHeaderControl();
            // When the template has no PART_Header part, the whole rendered size is returned,
            // which includes any expanded children.
            if (headerControl == null)
            {
                return item.RenderSize;
            }

            return new Size(headerControl.ActualWidth, headerControl.ActualHeight);
        }

        public static FrameworkElement GetHeaderControl( this TreeViewItem item ) => ( item?.Template?.FindName( "PART_Header", item ) ) as FrameworkElement;

        /// <summary>
        /// Depth counts TreeViewItem ancestors found in the visual tree. A top-level item is 0 and
        /// its child is 1. The loop body always returns, so it runs at most once, and the recursion
        /// does the walking.
        /// </summary>
        public static int GetDepth( this TreeViewItem item )
        {
            TreeViewItem parent;
            while ( ( parent = GetParent( item ) ) != null)
            {
                return GetDepth( parent ) + 1;
            }

            return 0;
        }

        private static TreeViewItem GetParent( TreeViewItem item )
        {
            var parent = item != null ? VisualTreeHelper.GetParent( item ) : null;

            // The walk stops at a TreeView too, so a top-level item yields null instead of
            // climbing past the tree into outer items.
            while ( parent != null && !(parent is TreeViewItem || parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent( parent );
            }

            return parent as TreeViewItem;
        }
    }
}
