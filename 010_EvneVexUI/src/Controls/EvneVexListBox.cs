using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a control that contains a list of selectable items.
    /// </summary>
    public class EvneVexListBox 
        : ListBox
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexListBox"/> class.
        /// </summary>
        static EvneVexListBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexListBox),
                new FrameworkPropertyMetadata(typeof(EvneVexListBox)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexListBox"/> class.
        /// </summary>
        public EvneVexListBox() : base()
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
            // Generated containers are EvneVexListBoxItem so every item checks that its data
            // context implements IItemViewModel.
            return item is EvneVexListBoxItem;
        }

        /// <summary>
        /// When you implement this method in a derived class, returns class-specific container object.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Windows.Controls.ListBoxItem"/>.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new EvneVexListBoxItem();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The list's data context must implement the generic IItemsControlViewModel interface,
            // for any type argument.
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
