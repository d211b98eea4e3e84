/*
 * Holds a boolean flag on any FrameworkElement as an attached property without metadata, so it
 * defaults to false and changing it runs no code here; bindings and styles may read or set it.
 */
using System.Windows;

namespace EvneVex.UI.Behaviors
{
    public static class MenuMonitor
    {
        public static readonly DependencyProperty IsContextMenuShownProperty =
            DependencyProperty.RegisterAttached(
                "IsContextMenuShown",
                typeof(bool),
                typeof(MenuMonitor));

        public static bool GetIsContextMenuShown(FrameworkElement element)
        {
            return (bool)element.GetValue(IsContextMenuShownProperty);
        }

        public static void SetIsContextMenuShown(FrameworkElement element, bool value)
        {
            element.SetValue(IsContextMenuShownProperty, value);
        }
    }
}
