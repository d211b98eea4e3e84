using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a <see cref="DataGrid"/> row.
    /// </summary>
    public class EvneVexDataGridRow 
        : DataGridRow
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexDataGridRow"/> class.
        /// </summary>
        static EvneVexDataGridRow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexDataGridRow),
                new FrameworkPropertyMetadata(typeof(EvneVexDataGridRow)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexDataGridRow"/> class.
        /// </summary>
        public EvneVexDataGridRow() : base()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each row's data context must implement IItemViewModel, immediately on change and
            // deferred after initialization.
            this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(IItemViewModel));
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(IItemViewModel));
        }
    }
}
