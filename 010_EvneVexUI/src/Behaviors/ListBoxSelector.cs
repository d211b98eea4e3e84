/*
 * Keeps a ListBox's selection in step with a view-model list in both directions. The
 * change-selection connector lets the view model push a selection. The first assignment of the
 * SelectedItems list copies it into the ListBox and installs a SelectionChanged handler, stored in
 * a private attached property, that rewrites the list from the ListBox on every selection change.
 * The stored handler also marks the ListBox as already wired, so later assignments of the list do
 * nothing here.
 */
using EvneVex.UI.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class ListBoxSelector
    {
        public static readonly DependencyProperty ChangeSelectionConnectorProperty =
            DependencyProperty.RegisterAttached(
                "ChangeSelectionConnector",
                typeof(ChangeSelectionActionConnector),
                typeof(ListBoxSelector),
                new FrameworkPropertyMetadata(OnChangeSelectionConnectorChanged));

        public static ChangeSelectionActionConnector GetChangeSelectionConnector(ListBox listBox)
        {
            return (ChangeSelectionActionConnector)listBox.GetValue(ChangeSelectionConnectorProperty);
        }

        public static void SetChangeSelectionConnector(ListBox listBox, ChangeSelectionActionConnector value)
        {
            listBox.SetValue(ChangeSelectionConnectorProperty, value);
        }

        private static void OnChangeSelectionConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ChangeSelectionActionConnector oldConnector)
            {
                oldConnector.SetExecuteHandler(null);
            }
            var listBox = (ListBox)target;
            if (e.NewValue is ChangeSelectionActionConnector newConnector)
            {
                newConnector.SetExecuteHandler((ChangeSelectionConnectorActionArgs args) =>
                {
                    var items = args.Items.Cast<object>().ToList();
                    // In single mode only the first requested item is used, and an empty request
                    // sets SelectedItem to null, clearing the selection.
                    if (listBox.SelectionMode == SelectionMode.Single)
                    {
                        listBox.SelectedItem = items.FirstOrDefault();
                    }
                    else
                    {
                        // Changes to SelectedItems raise SelectionChanged, so when SelectedItems
                        // is attached, its handler copies the new selection back into the bound
                        // list.
                        listBox.SelectedItems.Clear();
                        foreach (var item in items)
                        {
                            listBox.SelectedItems.Add(item);
                        }
                    }
                });
            }
        }

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItems",
                typeof(IList),
                typeof(ListBoxSelector),
                new FrameworkPropertyMetadata(OnSelectedItemsChanged));

        public static IList GetSelectedItems(ListBox listBox)
        {
            return (IList)listBox.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(ListBox listBox, IList value)
        {
            listBox.SetValue(SelectedItemsProperty, value);
        }

        /// <summary>
        /// Private, so only this class stores the handler; its presence is what stops the wiring
        /// being repeated.
        /// </summary>
        private static readonly DependencyProperty SelectionChangedHandlerProperty =
            DependencyProperty.RegisterAttached(
                "SelectionChangedHandler",
                typeof(SelectionChangedEventHandler),
                typeof(ListBoxSelector));

        private static SelectionChangedEventHandler GetSelectionChangedHandler(ListBox listBox)
        {
            return (SelectionChangedEventHandler)listBox.GetValue(SelectionChangedHandlerProperty);
        }

        private static void SetSelectionChangedHandler(ListBox listBox, SelectionChangedEventHandler value)
        {
            listBox.SetValue(SelectionChangedHandlerProperty, value);
        }

        private static void OnSelectedItemsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var listBox = (ListBox)target;

            // Returns early once wired, so assigning a different list later neither reapplies the
            // selection nor adds a second handler. The existing handler still writes to whichever
            // list is attached at the time.
            if (GetSelectionChangedHandler(listBox) != null)
                return;

            IList selectedItems = GetSelectedItems(listBox);

            if (selectedItems != null)
            {
                if (listBox.SelectionMode == SelectionMode.Single)
                {
                    // In single mode, a list of zero or several items leaves the current selection
                    // alone.
                    if (selectedItems.Count == 1)
                    {
                        listBox.SelectedItem = selectedItems[0];
                    }
                }
                else
                {
                    // Items are added to the existing selection without clearing it first.
                    foreach (var item in selectedItems)
                    {
                        listBox.SelectedItems.Add(item);
                    }
                }
            }

            SetSelectionChangedHandler(
                listBox,
                new SelectionChangedEventHandler(delegate (object sender, SelectionChangedEventArgs args)
                {
                    var selection = GetSelectedItems(listBox);

                    if (selection != null)
                    {
                        // A list that does not implement ISuspendableChangeNotification yields
                        // null here, and using accepts null, so such lists are rewritten with
                        // notifications raised per change.
                        using (((selection as ISuspendableChangeNotification)?.SuspendChangeNotification()))
                        {
                            // Clearing and refilling makes the bound list mirror
                            // listBox.SelectedItems exactly.
                            selection.Clear();
                            foreach (var item in listBox.SelectedItems)
                            {
                                selection.Add(item);
                            }
                        }
                    }
                }));
            listBox.SelectionChanged += GetSelectionChangedHandler(listBox);
        }


    }
}
