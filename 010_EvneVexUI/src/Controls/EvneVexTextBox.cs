using System;
using System.Windows;
using System.Windows.Controls;
using EvneVex.UI.Extensions;

namespace EvneVex.UI.Controls
{
    /// <summary>
    /// Represents a <see cref="TextBox"/> that directly integrates with <see cref="EvneVex.UI.Controls.ITextBoxViewModel"/>.
    /// </summary>
    public class EvneVexTextBox
        :TextBox
    {
        /// <summary>
        /// Initializes the <see cref="EvneVexTextBox"/> class.
        /// </summary>
        static EvneVexTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(EvneVexTextBox), 
                new FrameworkPropertyMetadata(typeof(EvneVexTextBox)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvneVexTextBox"/> class.
        /// </summary>
        public EvneVexTextBox()
            :base()
        {
            DataContextChanged +=OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The data context must implement ITextBoxViewModel; the deferred check below covers a
            // context inherited after initialization.
            this.EnsureDataContextImplementsInterfaceOfTypeImmediate(typeof(ITextBoxViewModel));
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.EnsureDataContextImplementsInterfaceOfTypeDeferred(typeof(ITextBoxViewModel));
        }
    }
}
