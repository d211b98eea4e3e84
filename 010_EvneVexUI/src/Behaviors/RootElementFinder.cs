/*
 * Chooses a UIElement to act as root for a visual. It tries, in order, the Content of the visual's
 * own window, then the Content of the application's main window, then the nearest Page ancestor or
 * else UserControl ancestor. It returns null when none applies.
 */
using EvneVex.UI.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class RootElementFinder
    {
        public static UIElement FindRoot(DependencyObject visual)
        {
            UIElement rootElement = null;
            if(Window.GetWindow(visual)?.Content is UIElement windowRoot)
            {
                rootElement = windowRoot;
            }
            if (rootElement == null)
            {
                if (Application.Current != null
                    && Application.Current.MainWindow != null
                    && Application.Current.MainWindow.Content is UIElement appRoot)
                    rootElement = appRoot;
                // Reached only when neither window yields UIElement content, for example when no
                // Application or MainWindow exists.
                if (rootElement == null)
                    rootElement = visual.FirstAncestorOfType<Page>(true) ?? (UIElement)visual.FirstAncestorOfType<UserControl>(true);
            }
            return rootElement;
        }
    }
}
