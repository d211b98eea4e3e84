/*
 * Extends ItemsControl with a single Header string, null by default, that a style or template can
 * show alongside the listed items.
 */
namespace Renravel.UI.Common.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    public class RenravelReadOnlyItemsControl : ItemsControl
    {
        /// <summary>
        /// Has no change callback; bindings only read it.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header",
                                        typeof(string),
                                        typeof(RenravelReadOnlyItemsControl),
                                        new PropertyMetadata(null));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
    }
}
