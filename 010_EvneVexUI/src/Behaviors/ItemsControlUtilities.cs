/*
 * Lets a view model scroll a given item into view through a connector attached to an ItemsControl.
 * When a connector is attached, the change callback gives it a handler that runs on execution and
 * picks one of three routes: walk a tree view's node path level by level, find a matching item by
 * id in a flat ItemsControl, or bring the element itself into view. BringItemIntoView does the
 * per-level work: it makes sure the items panel exists, then returns the realized container or
 * asks a virtualizing panel to realize it by index.
 */
using EvneVex.UI.Controls;
using EvneVex.UI.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class ItemsControlUtilities
    {
        public static readonly DependencyProperty BringIntoViewConnectorProperty =
            DependencyProperty.RegisterAttached(
                "BringIntoViewConnector",
                typeof(BringIntoViewActionConnector),
                typeof(ItemsControlUtilities),
                new FrameworkPropertyMetadata(OnBringIntoViewConnectorChanged));

        public static BringIntoViewActionConnector GetBringIntoViewConnector(ItemsControl itemsControl)
        {
            return (BringIntoViewActionConnector)itemsControl.GetValue(BringIntoViewConnectorProperty);
        }

        public static void SetBringIntoViewConnector(ItemsControl itemsControl, BringIntoViewActionConnector value)
        {
            itemsControl.SetValue(BringIntoViewConnectorProperty, value);
        }

        private static void OnBringIntoViewConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The old connector's handler is cleared first, so it no longer scrolls this control
            // once it is replaced or removed.
            if (e.OldValue is BringIntoViewActionConnector oldConnector)
            {
                oldConnector.SetExecuteHandler(null);
            }
            if (e.NewValue is BringIntoViewActionConnector newConnector)
            {
                // The check runs when the connector is attached, not when it executes, so misuse
                // shows up immediately.
                if (target is EvneVexTreeView)
                {
                    throw new NotSupportedException($"The {nameof(ItemsControlUtilities)}.{nameof(BringIntoViewConnectorProperty)} attached property is not supported for the {nameof(EvneVexTreeView)}.  Use the {nameof(EvneVexTreeView.BringIntoViewConnector)} property on the {nameof(EvneVexTreeView)} control directly.");
                }

                newConnector.SetExecuteHandler((BringIntoViewConnectorActionArgs args) =>
                {
                    // TreeView is tested before ItemsControl because a TreeView is also an
                    // ItemsControl and needs the level-by-level walk.
                    if (target is TreeView treeView)
                    {
                        ItemsControl currentItemsControl = treeView;
                        treeView
                            .GetDataContextOfInterfaceType<ILegacyTreeViewViewModel>()
                            .VisitNodesAlongPath(args.ItemPath, true, (ILegacyTreeNodeViewModel node, int _) =>
                            {
                                // Each visited node is searched inside the container returned for
                                // the previous one. With nodes A then B along the path, the tree
                                // yields A's container and A's container yields B's; returning
                                // true keeps the walk going.
                                currentItemsControl = (ItemsControl)BringItemIntoView(currentItemsControl, node);
                                return true;
                            });
                    }
                    else if (target is ItemsControl itemsControl)
                    {
                        // Matches an ItemId equal to the whole ItemPath string; when nothing
                        // matches, the request is ignored.
                        var item = itemsControl
                            .GetDataContextOfInterfaceType<IItemsControlViewModel>().Items
                            .Cast<IItemViewModel>()
                            .FirstOrDefault(i => i.ItemId == args.ItemPath);
                        if (item != null)
                        {
                            BringItemIntoView(itemsControl, item);
                        }
                    }
                    else if (target is FrameworkElement frameworkElement)
                    {
                        frameworkElement.BringIntoView();
                    }
                    else if (target is FrameworkContentElement frameworkContentElement)
                    {
                        frameworkContentElement.BringIntoView();
                    }
                });
            }
        }

        private static FrameworkElement BringItemIntoView(ItemsControl itemsControl, IItemViewModel data)
        {
            var itemsPanel = itemsControl.GetItemsPanel();
            if (itemsPanel is null)
            {
                // Calling Measure will force the ItemsPanelTemplate to be applied if the template is generated.
                itemsControl.Measure(new Size(itemsControl.ActualWidth, double.PositiveInfinity));
                itemsControl.InvalidateMeasure();

                itemsPanel = itemsControl.GetItemsPanel();
            }
            // The Children getter is read for its side effect of setting up the panel's child
            // collection before containers are queried; GC.KeepAlive only gives that read a use.
            GC.KeepAlive(itemsPanel.Children);

            var item = (FrameworkElement)itemsControl.ItemContainerGenerator.ContainerFromItem(data);
            if (item != null)
            {
                item.BringIntoView();
                return item;
            }

            // With virtualization the container may not exist yet; bringing its index into view
            // realizes it so ContainerFromIndex can return it.
            if (itemsPanel is VirtualizingPanel virtualizingPanel)
            {
                var childIndex = itemsControl.Items.IndexOf(data);
                virtualizingPanel.BringIndexIntoViewPublic(childIndex);
                return (FrameworkElement)itemsControl.ItemContainerGenerator.ContainerFromIndex(childIndex);
            }

            // Reached when no container exists for the item and the panel is not a
            // VirtualizingPanel.
            throw new ArgumentException($"Could not locate a container associated with item view model: {data}");
        }
    }

    public class BringIntoViewActionConnector : ViewActionConnector<BringIntoViewConnectorActionArgs>
    {
    }

    public class BringIntoViewConnectorActionArgs
    {
        public BringIntoViewConnectorActionArgs() : this(string.Empty)
        {
        }

        public BringIntoViewConnectorActionArgs(string itemPath)
        {
            ItemPath = itemPath;
        }

        public string ItemPath { get; }
    }
}
