using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a control that displays a collection of items.
    /// </summary>
    public class EvneVexListView
        : ListView
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexListView"/> class.
        /// </summary>
        static EvneVexListView()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexListView),
                new FrameworkPropertyMetadata(typeof(EvneVexListView)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexListView"/> class.
        /// </summary>
        public EvneVexListView() : base()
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
            // Generated containers are EvneVexListViewItem, which also matches the item container
            // style key of EvneVexGridView.
            return item is EvneVexListViewItem;
        }

        /// <summary>
        /// When you implement this method in a derived class, returns class-specific container object.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Windows.Controls.ListViewItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EvneVexListViewItem();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same rule as the other item controls: the data context must implement
            // IItemsControlViewModel for some type argument.
            this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(IItemsControlViewModel<>));
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(IItemsControlViewModel<>));
        }
    }
}
