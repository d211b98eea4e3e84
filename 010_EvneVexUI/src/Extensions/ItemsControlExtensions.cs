using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace EvneVex.UI.Extensions
{
    /// <summary>
    /// Finds item containers, groups, panels and selections of an ItemsControl for drag and drop.
    /// </summary>
    public static class ItemsControlExtensions
    {
        /// <summary>
        /// The container type the control generates for its items.
        /// </summary>
        private static Type GetItemContainerType(this ItemsControl itemsControl)
        {
            switch (itemsControl)
            {
                case TreeView _:
                case TreeViewItem _:
                    return typeof(TreeViewItem);
                case ListView _:
                    return typeof(ListViewItem);
                case ListBox _:
                    return typeof(ListBoxItem);
                case TabControl _:
                    return typeof(TabItem);
                case DataGrid _:
                    return typeof(DataGridRow);
                case ComboBox _:
                    return typeof(ComboBoxItem);
                case MenuBase _:
                case MenuItem _:
                    return typeof(MenuItem);
                default:
                    return typeof(UIElement);
            }
        }

        /// <summary>
        /// The item container of this control that holds the given element, or null.
        /// </summary>
        public static UIElement GetItemContainer(this ItemsControl itemsControl, UIElement child)
        {
            if (itemsControl.ItemContainerGenerator.IndexFromContainer(child) != -1)
            {
                return child;
            }
            return child.AncestorContainerOrSelf(itemsControl.GetItemContainerType(), itemsControl) as UIElement;
        }

        /// <summary>
        /// The item container under the given point, or null.
        /// </summary>
        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position)
        {
            var hit = itemsControl.InputHitTest(position) as UIElement
                ?? (VisualTreeHelper.HitTest(itemsControl, position)?.VisualHit)?.FirstAncestorOrSelfOfType<UIElement>();
            return hit == null ? null : itemsControl.GetItemContainer(hit);
        }

        /// <summary>
        /// The container nearest to the point along the panel's orientation: the last container
        /// that starts before it, or the first one when the point lies before them all.
        /// </summary>
        public static UIElement GetItemContainerAt(this ItemsControl itemsControl, Point position, Orientation searchDirection)
        {
            UIElement found = null;
            foreach (var container in itemsControl.GetAllItems<UIElement>(false).Where(c => c.IsVisible))
            {
                var origin = container.TranslatePoint(new Point(), itemsControl);
                var start = searchDirection == Orientation.Vertical ? origin.Y : origin.X;
                var point = searchDirection == Orientation.Vertical ? position.Y : position.X;
                if (found == null || start <= point)
                {
                    found = container;
                }
                if (start > point)
                {
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// The view group under the given point when the items are grouped, or null.
        /// </summary>
        public static CollectionViewGroup FindGroup(this ItemsControl itemsControl, Point position)
        {
            if (itemsControl.Items.Groups == null || itemsControl.Items.Groups.Count == 0)
            {
                return null;
            }
            var hit = VisualTreeHelper.HitTest(itemsControl, position)?.VisualHit;
            return hit?.FirstAncestorOrSelfOfType<GroupItem>()?.Content as CollectionViewGroup;
        }

        /// <summary>
        /// The panel that hosts the item containers, or null before the template is applied.
        /// </summary>
        public static Panel GetItemsPanel(this ItemsControl itemsControl)
        {
            var presenter = itemsControl.FirstDescendantOfType<ItemsPresenter>();
            return presenter != null && VisualTreeHelper.GetChildrenCount(presenter) > 0
                ? VisualTreeHelper.GetChild(presenter, 0) as Panel
                : null;
        }

        /// <summary>
        /// How the items panel lays out its items; vertical unless the panel says otherwise.
        /// </summary>
        public static Orientation GetItemsPanelOrientation(this ItemsControl itemsControl)
        {
            switch (itemsControl.GetItemsPanel())
            {
                case StackPanel stackPanel:
                    return stackPanel.Orientation;
                case VirtualizingStackPanel virtualizingStackPanel:
                    return virtualizingStackPanel.Orientation;
                case WrapPanel wrapPanel:
                    return wrapPanel.Orientation;
                case TabPanel _:
                    return Orientation.Horizontal;
                default:
                    return Orientation.Vertical;
            }
        }

        /// <summary>
        /// The selected items of the control, or an empty sequence when it has no selection.
        /// </summary>
        public static IEnumerable GetSelectedItems(this ItemsControl itemsControl)
        {
            switch (itemsControl)
            {
                case MultiSelector multiSelector:
                    return multiSelector.SelectedItems;
                case ListBox listBox:
                    return listBox.SelectionMode == SelectionMode.Single ? Enumerable.Repeat(listBox.SelectedItem, listBox.SelectedItem == null ? 0 : 1) : listBox.SelectedItems;
                case TreeView treeView:
                    return Enumerable.Repeat(treeView.SelectedItem, treeView.SelectedItem == null ? 0 : 1);
                case Selector selector:
                    return Enumerable.Repeat(selector.SelectedItem, selector.SelectedItem == null ? 0 : 1);
                default:
                    return Enumerable.Empty<object>();
            }
        }

        /// <summary>
        /// The generated containers of type T, with those of nested items when recursive.
        /// </summary>
        public static IEnumerable<T> GetAllItems<T>(this ItemsControl itemsControl, bool recursive) where T : DependencyObject
        {
            if (itemsControl == null)
            {
                yield break;
            }
            foreach (var item in itemsControl.Items)
            {
                var container = itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                if (container is T typed)
                {
                    yield return typed;
                }
                if (recursive && container is ItemsControl nested)
                {
                    foreach (var child in nested.GetAllItems<T>(true))
                    {
                        yield return child;
                    }
                }
            }
        }
    }
}
