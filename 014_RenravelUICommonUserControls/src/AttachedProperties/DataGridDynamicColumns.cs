/*
 * Keeps a DataGrid's columns in step with an attached ObservableCollection<PropertyColumn>.
 * Assigning the collection clears the grid and builds one text column per entry. Later Add and
 * Remove notifications from that collection rebuild the columns: they are sorted by header text
 * and the first one is moved to the end. Each grid's subscription handler is kept in a weak table,
 * so it can be unsubscribed when the collection is replaced. The two style properties are applied
 * only to columns added through an Add notification while the grid already has columns; the
 * initial build does not use them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Renravel.UI.Common.UserControls.AttachedProperties
{
    /// <summary>
    /// Attached properties of <see cref="DataGrid"/>.
    /// </summary>
    public class DataGridDynamicColumns
    {
        public static readonly DependencyProperty DynamicCellStyleProperty;
        public static readonly DependencyProperty DynamicColumnsProperty;
        public static readonly DependencyProperty DynamicElementEditingStyleProperty;

        /// <summary>
        /// Holds the handler each grid subscribed, so it can be taken off the old collection later.
        /// Weak keys let a grid be garbage-collected without removing its entry.
        /// </summary>
        private static readonly ConditionalWeakTable<DataGrid, NotifyCollectionChangedEventHandler> CollectionChangedHandlers = new ConditionalWeakTable<DataGrid, NotifyCollectionChangedEventHandler>();

        static DataGridDynamicColumns()
        {
            // These styles are read only in OnPropertyColumnCollectionChanged, so setting them
            // after columns exist does not restyle those columns.
            DynamicCellStyleProperty = DependencyProperty.RegisterAttached("DynamicCellStyle", typeof(Style), typeof(DataGridDynamicColumns), new PropertyMetadata(null));

            DynamicColumnsProperty = DependencyProperty.RegisterAttached("DynamicColumns", typeof(ObservableCollection<PropertyColumn>), typeof(DataGridDynamicColumns),
                new UIPropertyMetadata(null, OnDynamicColumnsChanged));

            DynamicElementEditingStyleProperty = DependencyProperty.RegisterAttached("DynamicElementEditingStyle", typeof(Style), typeof(DataGridDynamicColumns), new PropertyMetadata(null));
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetDynamicCellStyle(UIElement element, Style cellStyle)
        {
            element.SetValue(DynamicCellStyleProperty, cellStyle);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Style GetDynamicCellStyle(UIElement element)
        {
            return (Style)element.GetValue(DynamicCellStyleProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetDynamicElementEditingStyle(UIElement element, Style elementEditingStyle)
        {
            element.SetValue(DynamicElementEditingStyleProperty, elementEditingStyle);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Style GetDynamicElementEditingStyle(UIElement element)
        {
            return (Style)element.GetValue(DynamicElementEditingStyleProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ObservableCollection<PropertyColumn> GetDynamicColumns(DependencyObject element)
        {
            return (ObservableCollection<PropertyColumn>)element.GetValue(DynamicColumnsProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetDynamicColumns(DependencyObject element, ObservableCollection<PropertyColumn> columns)
        {
            element.SetValue(DynamicColumnsProperty, columns);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnDynamicColumnsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast throws InvalidCastException if DynamicColumns is attached to
            // anything other than a DataGrid.
            DataGrid dataGrid = (DataGrid)o;

            ObservableCollection<PropertyColumn> columns = e.NewValue as ObservableCollection<PropertyColumn>;

            ObservableCollection<PropertyColumn> oldColumns = e.OldValue as ObservableCollection<PropertyColumn>;
            NotifyCollectionChangedEventHandler oldHandler;
            // An entry exists only if an earlier non-empty collection was subscribed. Its handler
            // is removed from the old collection before any new subscription is made.
            if (CollectionChangedHandlers.TryGetValue(dataGrid, out oldHandler))
            {
                if (oldColumns != null) { oldColumns.CollectionChanged -= oldHandler; }
                CollectionChangedHandlers.Remove(dataGrid);
            }

            // Clearing happens before the null and empty check. A null or empty collection
            // therefore leaves the grid with no columns and no subscription, so items added later
            // to an empty collection never reach the grid.
            dataGrid.Columns.Clear();
            if (columns == null || !columns.Any()) { return; }

            foreach (PropertyColumn column in columns)
            {
                dataGrid.Columns.Add(GenerateDataGridColumn(column));
            }

            // The handler captures this grid and is detached when the collection is replaced.
            NotifyCollectionChangedEventHandler handler = (sender, collectionChangedEventArgs) =>
            {
                // The grid captured by the closure is passed on; the event's sender, which is the
                // collection, is ignored.
                OnPropertyColumnCollectionChanged(dataGrid, collectionChangedEventArgs);
            };
            columns.CollectionChanged += handler;
            // The earlier entry for this grid was removed above, so Add does not meet a duplicate
            // key.
            CollectionChangedHandlers.Add(dataGrid, handler);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnPropertyColumnCollectionChanged(DataGrid dataGrid, NotifyCollectionChangedEventArgs e)
        {
            // Snapshot of the current grid columns, used as the working list that is reordered and
            // written back.
            ObservableCollection<DataGridColumn> refreshed = new ObservableCollection<DataGridColumn>(dataGrid.Columns);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // If the grid has no columns, the new column is added directly, with no styles
                    // and no reordering. Otherwise it gets both attached styles and the whole
                    // column set is rebuilt, once per added item.
                    foreach (PropertyColumn newCol in e.NewItems)
                    {
                        if (dataGrid.Columns.Count == 0)
                        {
                            dataGrid.Columns.Add(GenerateDataGridColumn (newCol));
                        }
                        else {
                            DataGridColumn dynamicColumn = GenerateDataGridColumn(newCol);
                            ((DataGridTextColumn)dynamicColumn).EditingElementStyle = GetDynamicElementEditingStyle(dataGrid);
                            dynamicColumn.CellStyle = GetDynamicCellStyle(dataGrid);
                            refreshed.Add(dynamicColumn);

                            //
                            // Clear columns
                            //
                            dataGrid.Columns.Clear();

                            //
                            // Refresh columns
                            //
                            dataGrid.Columns.AddRange(Reorganize(refreshed));

                            // Refreshes the item view so rows are regenerated against the rebuilt
                            // columns.
                            dataGrid.Items.Refresh();
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Columns are matched by header text equal to PropertyName, and entries with
                    // no matching column are skipped. Replace, Move and Reset actions fall through
                    // the switch and leave the grid unchanged.
                    foreach (PropertyColumn oldItem in e.OldItems)
                    {
                        DataGridColumn toRemove = TryGetColumn(dataGrid, oldItem);
                        if (toRemove != null) { refreshed.Remove(toRemove); }
                    }

                    // The rebuild and reorder run even if nothing matched, so a Remove of an
                    // unknown name still reorders the grid.
                    dataGrid.Columns.Clear();
                    dataGrid.Columns.AddRange(Reorganize(refreshed));
                    dataGrid.Items.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Sorts by header text, then moves the first column to the end. Example: headers B, A, C
        /// sort to A, B, C, and the result is B, C, A, with A's DisplayIndex set to 2. A null
        /// header sorts as an empty string because Convert.ToString returns an empty string for
        /// null.
        /// </summary>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<DataGridColumn> Reorganize(ObservableCollection<DataGridColumn> columns)
        {
            //
            // Sort columns by name
            //
            List<DataGridColumn> orderedColumns = columns.OrderBy(dataGridColumn => Convert.ToString(dataGridColumn.Header)).ToList();

            // The empty case returns early, because the code below indexes the first element.
            if (orderedColumns.Count == 0) { return orderedColumns; }

            //
            // Move first column to the last place
            //
            DataGridColumn firstDataGridColumn = orderedColumns[0];
            firstDataGridColumn.DisplayIndex = orderedColumns.Count - 1;
            orderedColumns.Remove(firstDataGridColumn);
            orderedColumns.Add(firstDataGridColumn);

            return orderedColumns;
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DataGridColumn TryGetColumn(DataGrid dataGrid, PropertyColumn propertyColumn)
        {
            // Returns the first column whose header text equals the property name, or null if none
            // matches. With duplicate names, only the first match is found.
            return dataGrid.Columns.FirstOrDefault(dataGridColumn => Convert.ToString(dataGridColumn.Header) == propertyColumn.PropertyName);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DataGridColumn GenerateDataGridColumn(PropertyColumn column) {
            // The row item's DataValues is indexed by the property name, for example
            // DataValues[Price] for "Price". Edits are pushed to the source on every keystroke and
            // raise SourceUpdated.
            Binding columnBinding = new Binding("DataValues[" + column.PropertyName + "]")
            {
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                NotifyOnSourceUpdated = true
            };
            // Only enumeration-description columns get the letters-then-alphanumerics check.
            if (column.IsEnumerationDescription)
            {
                columnBinding.ValidationRules.Add(new AlphaNumericInlineValidationRule());
            }

            return new DataGridTextColumn
            {
                Header = column.PropertyName,
                Binding = columnBinding,
                Width = new DataGridLength (1, DataGridLengthUnitType.Star)
            };
        }
    }

    /// <summary>
    /// Accepts a string that starts with one or more ASCII letters followed only by letters or
    /// digits: "Abc12" passes, while "1abc", "a_b" and "" fail. A non-string value throws at the
    /// cast, and a null string makes Regex.IsMatch throw ArgumentNullException.
    /// </summary>
    public class AlphaNumericInlineValidationRule : ValidationRule
    {
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var regex = new Regex(@"^[A-Za-z]+[A-Za-z0-9]*$");
            var valueFromView = (string)value;

            if (regex.IsMatch(valueFromView))
            {
                return ValidationResult.ValidResult;
            }
            // The message embeds the rejected text, for example "1abc is not an allowed value.".
            return new ValidationResult(false, valueFromView + " is not an allowed value.");
        }
    }
}
