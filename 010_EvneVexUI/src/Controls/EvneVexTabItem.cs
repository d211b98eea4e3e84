using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a selectable tab inside a <see cref="EvneVexTabControl"/>.
    /// </summary>
    public class EvneVexTabItem 
        : TabItem
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexTabItem"/> class.
        /// </summary>
        static EvneVexTabItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexTabItem),
                new FrameworkPropertyMetadata(typeof(EvneVexTabItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexTabItem"/> class.
        /// </summary>
        public EvneVexTabItem() : base()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each tab's data context must implement IItemViewModel.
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
