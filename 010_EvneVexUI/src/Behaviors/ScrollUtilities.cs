/*
 * Attached flag that swallows Ctrl+Up and Ctrl+Down key presses on an element and its descendants.
 * True subscribes a shared KeyDown handler that also sees handled events, and false removes it.
 */
using System.Windows;
using System.Windows.Input;

namespace EvneVex.UI.Behaviors
{
    public static class ScrollUtilities
    {
        public static readonly DependencyProperty DisableArrowKeysProperty = DependencyProperty.RegisterAttached(
            "DisableArrowKeys", typeof(bool), typeof(ScrollUtilities), new FrameworkPropertyMetadata(OnDisableArrowKeysChanged));

        /// <summary>
        /// Single static instance so the RemoveHandler call matches the delegate that was added.
        /// </summary>
        private static KeyEventHandler KeyDownHandler = new KeyEventHandler(OnKeyDown);

        public static bool GetDisableArrowKeys(UIElement target)
        {
            return (bool)target.GetValue(DisableArrowKeysProperty);
        }

        public static void SetDisableArrowKeys(UIElement treeView, bool value)
        {
            treeView.SetValue(DisableArrowKeysProperty, value);
        }

        private static void OnDisableArrowKeysChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = (UIElement)target;
            if ((bool)e.NewValue)
            {
                uiElement.AddHandler(UIElement.KeyDownEvent, KeyDownHandler, true);
            }
            else
            {
                uiElement.RemoveHandler(UIElement.KeyDownEvent, KeyDownHandler);
            }
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The OR keeps an event that is already handled marked as handled. Modifiers must
            // equal Control exactly: Ctrl+Down is swallowed, but Ctrl+Shift+Down is not, because
            // Modifiers is then Control|Shift.
            e.Handled |= (e.Key == Key.Down || e.Key == Key.Up) && Keyboard.Modifiers == ModifierKeys.Control;
        }
    }
}
