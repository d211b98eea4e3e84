using System.Windows;

namespace EvneVex.UI
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool?),
                typeof(DialogCloser),
                new FrameworkPropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // On anything other than a Window the change is ignored.
            if (!(target is Window window)) return;

            //  https://stackoverflow.com/questions/501886/c-sharp-language-wpf-dialoghost-how-to-close-a-window

            // The first time this is hit, the newValue will be the default, which is null
            bool? newValue = e.NewValue as bool?;
            // A non-null value closes a window shown with ShowDialog; WPF throws if the window was
            // not shown modally.
            window.DialogResult = newValue;

            // after we do the above, the window state is messed up
            if (window.DialogResult != newValue)
            {
                // so we set it again. This time it works
                window.DialogResult = newValue;
            }
        }

        /// <summary>
        /// Setting the value it already holds raises no change, so the handler above does not run
        /// again.
        /// </summary>
        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
