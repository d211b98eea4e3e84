using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a control that displays data in customizable columns and rows.
    /// </summary>
    public class EvneVexDataGrid 
        : DataGrid
    {
        /// <summary>
        /// Identifies the <see cref="SortArrowIconTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SortArrowIconTemplateProperty;

        /// <summary>
        /// Initializes the <see cref="EvneVexDataGrid"/> class.
        /// </summary>
        static EvneVexDataGrid()
        {
            // No default value is given, so the sort arrow template is null until a style or
            // caller sets it.
            SortArrowIconTemplateProperty =
                DependencyProperty.Register(
                    nameof(SortArrowIconTemplate),
                    typeof(DataTemplate),
                    typeof(EvneVexDataGrid));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexDataGrid),
                new FrameworkPropertyMetadata(typeof(EvneVexDataGrid)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexDataGrid"/> class.
        /// </summary>
        public EvneVexDataGrid()
            :base()
        {
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Determines whether the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// <see langword="true"/> if the item is (or is eligible to be) its own container; otherwise, <see langword="false"/>.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Rows are EvneVexDataGridRow so each row gets its own style and checks its data
            // context for IItemViewModel.
            return item is EvneVexDataGridRow;
        }

        /// <summary>
        /// When you implement this method in a derived class, returns class-specific container object.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Windows.Controls.DataGridRow"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EvneVexDataGridRow();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Data context changes are checked at once; the initial one is checked deferred, since
            // it may be inherited after OnInitialized runs.
            this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(IItemsControlViewModel<>));
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(IItemsControlViewModel<>));
        }

        /// <summary>
        /// Gets or sets the <see cref="SortArrowIconTemplate"/> to use for columns on which the items in the <see cref="DataGrid"/> are sorted.
        /// </summary>
        /// <value>
        /// A <see cref="DataTemplate"/> to use for columns on which the items in the <see cref="DataGrid"/> are sorted. The default is <see langword="null"/>.
        /// </value>
        public DataTemplate SortArrowIconTemplate
        {
            get
            {
                return (DataTemplate)GetValue(SortArrowIconTemplateProperty);
            }

            set
            {
                SetValue(SortArrowIconTemplateProperty, value);
            }
        }
    }
}
