using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents an item in a control that displays a collection of items.
    /// </summary>
    public class EvneVexListViewItem 
        : ListViewItem
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexListViewItem"/> class.
        /// </summary>
        static EvneVexListViewItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexListViewItem),
                new FrameworkPropertyMetadata(typeof(EvneVexListViewItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexListViewItem"/> class.
        /// </summary>
        public EvneVexListViewItem() : base()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each list view item's data context must implement IItemViewModel.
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
