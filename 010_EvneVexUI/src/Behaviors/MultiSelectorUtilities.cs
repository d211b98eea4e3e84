/*
 * Bridges a MultiSelector's SelectedItems with view-model lists in both directions.
 * ChangeSelectionConnector lets the view model push a selection: the attached connector is handed
 * a delegate that replaces the control's selection with the given items. The SelectedItems
 * attached property seeds the control's selection from a bound IList the first time it is set.
 * After that, it rewrites that list from the control on every SelectionChanged. The per-control
 * SelectionChanged delegate is kept in a private attached property, which also marks the control
 * as already wired.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvneVex.UI.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class MultiSelectorUtilities
    {
        public static readonly DependencyProperty ChangeSelectionConnectorProperty =
            DependencyProperty.RegisterAttached("ChangeSelectionConnector", typeof(ChangeSelectionActionConnector), typeof(MultiSelectorUtilities),
                new FrameworkPropertyMetadata(OnChangeSelectionConnectorChanged));

        public static ChangeSelectionActionConnector GetChangeSelectionConnector(MultiSelector multiSelector)
        {
            return (ChangeSelectionActionConnector)multiSelector.GetValue(ChangeSelectionConnectorProperty);
        }

        public static void SetChangeSelectionConnector(MultiSelector multiSelector, ChangeSelectionActionConnector value)
        {
            multiSelector.SetValue(ChangeSelectionConnectorProperty, value);
        }

        /// <summary>
        /// The old connector's handler is nulled so it can no longer change a control it has been
        /// detached from.
        /// </summary>
        private static void OnChangeSelectionConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ChangeSelectionActionConnector oldConnector)
            {
                oldConnector.SetExecuteHandler(null);
            }

            var multiSelector = (MultiSelector)target;

            if (e.NewValue is ChangeSelectionActionConnector connector)
            {
                connector.SetExecuteHandler(args =>
                {
                    // The items are copied before clearing. If args.Items is the list bound
                    // through SelectedItems, the Clear below raises SelectionChanged, and the
                    // mirroring handler would rewrite that list mid-enumeration.
                    var items = args.Items.Cast<object>().ToList();
                    multiSelector.SelectedItems.Clear();
                    foreach (var item in items)
                    {
                        multiSelector.SelectedItems.Add(item);
                    }
                });
            }
        }

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(IList), typeof(MultiSelectorUtilities),
                new FrameworkPropertyMetadata(OnSelectedItemsChanged));

        /// <summary>
        /// Private storage for the mirroring delegate; a non-null value means this control is
        /// already subscribed.
        /// </summary>
        private static readonly DependencyProperty SelectionChangedHandlerProperty =
            DependencyProperty.RegisterAttached("SelectionChangedHandler", typeof(SelectionChangedEventHandler), typeof(MultiSelectorUtilities));

        public static IList GetSelectedItems(MultiSelector multiSelector)
        {
            return (IList)multiSelector.GetValue(SelectedItemsProperty);
        }

        public static void SetSelectedItems(MultiSelector multiSelector, IList value)
        {
            multiSelector.SetValue(SelectedItemsProperty, value);
        }

        private static SelectionChangedEventHandler GetSelectionChangedHandler(MultiSelector multiSelector)
        {
            return (SelectionChangedEventHandler)multiSelector.GetValue(SelectionChangedHandlerProperty);
        }

        private static void SetSelectionChangedHandler(MultiSelector multiSelector, SelectionChangedEventHandler value)
        {
            multiSelector.SetValue(SelectionChangedHandlerProperty, value);
        }

        private static void OnSelectedItemsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var multiSelector = (MultiSelector)target;
            // Only the first assignment seeds the selection and subscribes. A later list still
            // receives updates, because the handler reads GetSelectedItems at event time.
            if (GetSelectionChangedHandler(multiSelector) != null)
                return;
            var items = GetSelectedItems(multiSelector);

            if (items != null)
            {
                // Seeding adds each item to the control's selection without clearing it first.
                foreach (var item in items)
                    multiSelector.SelectedItems.Add(item);
            }

            SetSelectionChangedHandler(multiSelector, (sender, args) =>
            {
                var selectedItems = GetSelectedItems(multiSelector);
                if (selectedItems != null)
                {
                    // The using statement accepts a null resource, so a list without
                    // ISuspendableChangeNotification is rewritten directly. Otherwise, the
                    // returned disposable is held for the whole rewrite.
                    using (((selectedItems as ISuspendableChangeNotification)?.SuspendChangeNotification()))
                    {
                        // The list is fully replaced: with the control selecting A and C, the list
                        // becomes exactly A, C whatever it held before.
                        selectedItems.Clear();
                        foreach (var i in multiSelector.SelectedItems)
                            selectedItems.Add(i);
                    }
                }
            });

            // Subscribes the stored delegate instance rather than the local lambda, so the same
            // instance can be retrieved from the control later.
            multiSelector.SelectionChanged += GetSelectionChangedHandler(multiSelector);
        }
    }
}
