/*
 * Attached properties for a Mindscape DiagramSurface. When CanScrollWithMouseWheel is switched on,
 * a PreviewMouseWheel handler pans the surface's scroll viewer by 20 units per wheel notch:
 * vertically by default, horizontally with Shift, and not at all with Ctrl. FloatingContent only
 * stores a value on the element.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Mindscape.WpfDiagramming;

namespace Renravel.UI.Common.UserControls.AttachedProperties
{
    public static class DiagramSurfaceProperty
    {
        public static readonly DependencyProperty CanScrollWithMouseWheelProperty;
        public static readonly DependencyProperty FloatingContentProperty;

        static DiagramSurfaceProperty()
        {
            // The change callback runs only when the value actually changes, so setting true twice
            // subscribes the handler once. The false default means no handler until the property
            // is turned on.
            CanScrollWithMouseWheelProperty =
                DependencyProperty.RegisterAttached("CanScrollWithMouseWheel", typeof(bool), typeof(DiagramSurfaceProperty),
                    new PropertyMetadata(false, CanScrollWithMouseWheel));

            FloatingContentProperty =
                DependencyProperty.RegisterAttached("FloatingContent", typeof(object), typeof(DiagramSurfaceProperty),
                    new PropertyMetadata(null));
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetCanScrollWithMouseWheel(DependencyObject element, bool value)
        {
            element.SetValue(CanScrollWithMouseWheelProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetCanScrollWithMouseWheel(DependencyObject element)
        {
            return (bool)element.GetValue(CanScrollWithMouseWheelProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetFloatingContent(DependencyObject element, object value)
        {
            element.SetValue(FloatingContentProperty, value);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object GetFloatingContent(DependencyObject element)
        {
            return element.GetValue(FloatingContentProperty);
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CanScrollWithMouseWheel(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws InvalidCastException if the property is set on anything other than a
            // DiagramSurface.
            var diagram = (DiagramSurface)o;
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                diagram.PreviewMouseWheel += OnMouseWheel;
            }
            else
            {
                diagram.PreviewMouseWheel -= OnMouseWheel;
            }
        }

        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnMouseWheel(object o, MouseWheelEventArgs e)
        {
            var diagram = (DiagramSurface)o;
            // With Ctrl held, the handler does nothing. It never sets e.Handled, so the wheel
            // event keeps routing in every case.
            if (!Keyboard.PrimaryDevice.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // A positive delta moves the viewport up by 20, or left by 20 with Shift. A zero
                // or negative delta moves it down or right by 20. The step size is fixed,
                // regardless of how large Delta is.
                if (e.Delta > 0)
                {
                    if (Keyboard.PrimaryDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        diagram.ScrollViewer.TranslateViewPort(-20, 0);
                    }
                    else
                    {
                        diagram.ScrollViewer.TranslateViewPort(0, -20);
                    }
                }
                else
                {
                    if (Keyboard.PrimaryDevice.Modifiers.HasFlag(ModifierKeys.Shift))
                    {
                        diagram.ScrollViewer.TranslateViewPort(20, 0);
                    }
                    else
                    {
                        diagram.ScrollViewer.TranslateViewPort(0, 20);
                    }
                }
            }
        }
    }
}
