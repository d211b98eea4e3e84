using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a selectable item inside a <see cref="EvneVexListBox"/>.
    /// </summary>
    public class EvneVexListBoxItem 
        : ListBoxItem
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexListBoxItem"/> class.
        /// </summary>
        static EvneVexListBoxItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexListBoxItem),
                new FrameworkPropertyMetadata(typeof(EvneVexListBoxItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexListBoxItem"/> class.
        /// </summary>
        public EvneVexListBoxItem() : base()
        {
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Checked on every data context change and once more, deferred, after initialization.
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
