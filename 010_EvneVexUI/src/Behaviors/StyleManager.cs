/*
 * Adds the library's implicit control styles to an element. When UseImplicitStyles becomes true on
 * a FrameworkElement, a shared dictionary from EvneVexPackUris.ImplicitControls is merged into the
 * element's Resources. On the first Loaded, the element's Resources must still be that same
 * instance, otherwise InvalidOperationException is thrown. Setting the flag back to false does
 * nothing, so the merged dictionary stays.
 */
using System;
using System.Windows;

namespace EvneVex.UI.Behaviors
{
    public static class StyleManager
    {
        public static readonly DependencyProperty UseImplicitStylesProperty = DependencyProperty.RegisterAttached(
            "UseImplicitStyles", typeof(bool), typeof(EvneVex.UI.Behaviors.StyleManager),
            new FrameworkPropertyMetadata(OnUseImplicitStylesChanged));

        public static bool GetUseImplicitStyles(FrameworkElement target)
        {
            return (bool)target.GetValue(UseImplicitStylesProperty);
        }

        public static void SetUseImplicitStyles(FrameworkElement target, bool value)
        {
            target.SetValue(UseImplicitStylesProperty, value);
        }

        private static void OnUseImplicitStylesChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)target;
            if (((bool)e.NewValue))
            {
                // Captured so the Loaded check can compare references; a replacement Resources
                // dictionary would not contain the merged implicit styles.
                var originalResources = element.Resources;
                originalResources.MergedDictionaries.Add(new SharedResourceDictionary { Source = EvneVexPackUris.ImplicitControls });

                void VerifyResourceDictionaryNotAltered(object sender, RoutedEventArgs args)
                {
                    // Unsubscribes before checking, so the verification runs on the first load
                    // only, even if the element is loaded again later.
                    element.Loaded -= VerifyResourceDictionaryNotAltered;
                    if(!object.ReferenceEquals(originalResources, element.Resources))
                        throw new InvalidOperationException($"Element {target.GetType().Name} cannot specify a resource dictionary with {nameof(UseImplicitStylesProperty)} set to True.");
                }

                element.Loaded += VerifyResourceDictionaryNotAltered;
            }
        }
    }
}
