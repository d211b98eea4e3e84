using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Specifies a control that can be filled with a collection of <see cref="EvneVexTabItem"/> instances.
    /// </summary>
    public class EvneVexTabControl 
        : TabControl
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexTabControl"/> class.
        /// </summary>
        static EvneVexTabControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexTabControl),
                new FrameworkPropertyMetadata(typeof(EvneVexTabControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexTabControl"/> class.
        /// </summary>
        public EvneVexTabControl() : base()
        {
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Determines whether an item is, or is eligible to be, its own container.
        /// </summary>
        /// <param name="item">The item to test.</param>
        /// <returns>
        /// <see langword="true"/> if the provided item is its own container; otherwise, <see langword="false"/>.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Tabs are generated as EvneVexTabItem so each tab checks its data context for
            // IItemViewModel.
            return item is EvneVexTabItem;
        }

        /// <summary>
        /// Creates or identifies the container that is used to host the item in a <see cref="EvneVexTabControl"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="EvneVexTabItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EvneVexTabItem();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The tab control's data context must implement IItemsControlViewModel for some type
            // argument.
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
