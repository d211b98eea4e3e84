/*
 * Records, when a mouse button goes down on a drag source, where the press happened and which item
 * or items a drag would carry. The constructor does all the work. For an ItemsControl source, it
 * finds the item container under the pointer, first from the element that raised the event and
 * then by position. It then records that container's owning collection, index and item, and
 * decides whether the selection or only the pressed item is dragged. For any other element it uses
 * that element's DataContext. The drag data itself is fetched later: CaptureData asks the source
 * view model for it, and Data throws until CaptureData has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using EvneVex.UI.Controls;
using EvneVex.UI.Extensions;
using Microsoft;

namespace EvneVex.UI.Behaviors
{
    public class DragInfo : IDragInfo
    {
        private IDataObject _data;
        private IDragSourceViewModel _sourceViewModel;

        public DragInfo(UIElement dragSource, MouseButtonEventArgs e)
        {
            this.DragStartPosition = e.GetPosition(dragSource);
            this.DragSource = dragSource;
            // This is the first UIElement among the event's original source and its ancestors, so
            // a press on a non-UIElement inside a template still yields an element to map and
            // measure against.
            var ancestor = (e.OriginalSource as DependencyObject)?.AncestorsAndSelf().OfType<UIElement>().FirstOrDefault();

            var listView = dragSource as ItemsControl;
            if (listView != null)
            {
                this.SourceGroup = listView.FindGroup(this.DragStartPosition);

                UIElement itemVisual = null;
                if (ancestor != null)
                {
                    itemVisual = listView.GetItemContainer(ancestor);
                }

                // If the pressed element is not inside an item container (for example a press in
                // the gap between items), the container is looked up by position along the panel's
                // orientation instead.
                if (itemVisual == null)
                {
                    var positionInContainer = e.GetPosition(listView);
                    itemVisual = ItemsControlExtensions.GetItemContainerAt(listView, positionInContainer, listView.GetItemsPanelOrientation());
                }

                if (itemVisual != null)
                {
                    this.PositionInDraggedItem = e.GetPosition(itemVisual);
                    // For nested items, such as child TreeViewItems, the owning ItemsControl is
                    // not listView, so the collection and index below come from that inner
                    // control.
                    var itemParent = ItemsControl.ItemsControlFromItemContainer(itemVisual);
                    if (itemParent != null)
                    {
                        // ItemsSource is preferred so handlers see the bound collection; Items is
                        // used only when nothing is bound.
                        this.SourceCollection = itemParent.ItemsSource;
                        if (this.SourceCollection == null)
                        {
                            this.SourceCollection = itemParent.Items;
                        }

                        // Don't allow dragging from a TreeViewItem that's nested in a TreeView considered a drag source.
                        // Obviously, we assume that the nested TreeView was not itself considered a drag source.
                        if (!ReferenceEquals(itemParent, listView))
                        {
                            if (itemVisual is TreeViewItem tvi)
                            {
                                var tv = tvi.FirstAncestorOrSelfOfType<TreeView>();
                                if (tv != null && !ReferenceEquals(tv, listView) && !tv.IsDragSource())
                                {
                                    // Returning here leaves SourceItem, SourceItemIndex and
                                    // SourceItems at their defaults, so nothing from the nested
                                    // TreeView is picked as the dragged item.
                                    return;
                                }
                            }
                            else if (listView.ItemContainerGenerator.IndexFromContainer(itemParent) < 0 && !itemParent.IsDragSource())
                            {
                                // This rejects items of a nested ItemsControl that is neither
                                // itself an item container of listView nor marked as a drag
                                // source.
                                return;
                            }
                        }

                        // IndexFromContainer gives -1 if the generator does not know the
                        // container.
                        this.SourceItemIndex = itemParent.ItemContainerGenerator.IndexFromContainer(itemVisual);
                        this.SourceItem = itemParent.ItemContainerGenerator.ItemFromContainer(itemVisual);
                    }
                    else
                    {
                        // There is no owning ItemsControl, so there is no index to report.
                        this.SourceItemIndex = -1;
                    }

                    this.SourceItems = listView.GetSelectedItems();

                    // If the only item selected is the item we'll be dragging (eg - without holding
                    // ctrl down), treat it as if it were unselected.
                    if (this.SourceItems.Cast<object>().Count() <= 1
                        || (this.SourceItem != null && !this.SourceItems.Cast<object>().Contains(this.SourceItem)))
                    {
                        // With selection {A, B}, pressing on unselected C drags only C. With
                        // selection {A}, pressing on A also drags just A. With selection {A, B},
                        // pressing on A drags both.
                        this.SourceItems = Enumerable.Repeat(this.SourceItem, 1);
                    }

                    // The drag adorner is drawn from the pressed container itself.
                    this.ItemContainer = this.VisualForDragAdorner = itemVisual;
                }
                else
                {
                    // The press missed every item, so only the collection is recorded; SourceItems
                    // falls back to empty below.
                    this.SourceCollection = listView.ItemsSource;
                    if (this.SourceCollection == null)
                    {
                        this.SourceCollection = listView.Items;
                    }
                }
            }
            else
            {
                // A non-list source drags its own DataContext as a single item.
                this.SourceItem = (dragSource as FrameworkElement)?.DataContext;
                if (this.SourceItem != null)
                {
                    this.SourceItems = Enumerable.Repeat(this.SourceItem, 1);
                }

                {
                    // The offset is taken relative to the pressed element when one was found;
                    // otherwise it equals DragStartPosition, which is relative to the whole
                    // source.
                    this.PositionInDraggedItem = (ancestor != null) ? e.GetPosition(ancestor) : this.DragStartPosition;
                }
            }

            // Every path that reaches here leaves SourceItems non-null; the early returns above
            // skip this.
            if (this.SourceItems == null)
            {
                this.SourceItems = Enumerable.Empty<object>();
            }
        }

        private bool IsDataInitialized { get; set; }

        /// <summary>
        /// Data separates "not captured yet" (it throws) from "captured as null": the private
        /// setter marks it initialized whatever value it receives.
        /// </summary>
        public IDataObject Data
        {
            get
            {
                if (!this.IsDataInitialized)
                {
                    throw new InvalidOperationException("Drag data not initialized.");
                }

                return this._data;
            }

            private set
            {
                this.IsDataInitialized = true;
                this._data = value;
            }
        }

        public IDragSourceViewModel SourceViewModel
        {
            get
            {
                // The view model is found once and cached. The nearest FrameworkElement's
                // DataContext is tried first, then the nearest FrameworkContentElement's. If
                // neither implements IDragSourceViewModel it throws, so nothing is cached and the
                // next access searches again.
                return this._sourceViewModel
                    ?? (this._sourceViewModel = (this.DragSource.FirstAncestorOrSelfOfType<FrameworkElement>()?.DataContext as IDragSourceViewModel ?? this.DragSource.FirstAncestorOrSelfOfType<FrameworkContentElement>()?.DataContext as IDragSourceViewModel)
                        ?? throw new InvalidOperationException("DragDropManager.IsDragSource can only be set to true on elements with a DataContext that implements IDragSourceViewModel."));
            }
        }

        public Point DragStartPosition { get; }

        public Point PositionInDraggedItem { get; }

        public IEnumerable SourceCollection { get; }

        public CollectionViewGroup SourceGroup { get; }

        public int SourceItemIndex { get; }

        public object SourceItem { get; }

        public IEnumerable SourceItems { get; }

        public UIElement DragSource { get; }

        public UIElement ItemContainer { get; }

        public UIElement VisualForDragAdorner { get; }

        /// <summary>
        /// This must run before Data is read. Each call asks the view model again and replaces any
        /// earlier data.
        /// </summary>
        public void CaptureData()
        {
            this.Data = this.SourceViewModel.GetDragData();
        }
    }

}
