/*
 * Bridges keyboard input on a UI element to view-model connectors. Attaching an escape or
 * key-pressed connector registers a KeyDown handler that also receives already handled events. On
 * each key press, that handler looks up the connector attached at that moment before invoking it.
 * A separate boolean property makes Return commit the text of the focused TextBox, or of an
 * enclosing ComboBox, to its binding source right away.
 */
using EvneVex.UI.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvneVex.UI.Behaviors
{
    public static class KeyboardMonitor
    {
        public static readonly DependencyProperty EscapeKeyPressedConnectorProperty =
            DependencyProperty.RegisterAttached(
                "EscapeKeyPressedConnector",
                typeof(ViewEventConnector),
                typeof(KeyboardMonitor),
                new FrameworkPropertyMetadata(OnEscapeKeyPressedConnectorChanged));

        private static ViewEventConnector GetEscapeKeyPressedConnector(UIElement element)
        {
            return (ViewEventConnector)element.GetValue(EscapeKeyPressedConnectorProperty);
        }

        public static void SetEscapeKeyPressedConnector(UIElement element, ViewEventConnector value)
        {
            element.SetValue(EscapeKeyPressedConnectorProperty, value);
        }

        private static void OnEscapeKeyPressedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)target;
            // Adding before removing keeps exactly one registration when one connector replaces
            // another: the add makes two and the remove takes one away. Setting null only removes.
            if (e.NewValue != null)
            {
                // Passing true delivers KeyDown even after a child control has marked it handled.
                element.AddHandler(UIElement.KeyDownEvent, KeyDownHandler, true);
            }
            if (e.OldValue != null)
            {
                element.RemoveHandler(UIElement.KeyDownEvent, KeyDownHandler);
            }
        }

        /// <summary>
        /// Kept in a static field so the same delegate instance is passed to AddHandler and
        /// RemoveHandler.
        /// </summary>
        private static readonly RoutedEventHandler KeyDownHandler = OnKeyDown;

        private static void OnKeyDown(object sender, RoutedEventArgs e)
        {
            var keyEventArgs = (KeyEventArgs)e;
            if (keyEventArgs.Key == Key.Escape)
            {
                // The connector is read at key time rather than captured, so the most recently
                // attached connector is the one invoked.
                GetEscapeKeyPressedConnector((UIElement)sender)?.ExecuteHandler();
            }
        }

        public static readonly DependencyProperty KeyPressedConnectorProperty =
            DependencyProperty.RegisterAttached(
                "KeyPressedConnector",
                typeof(KeyPressedEventConnector),
                typeof(KeyboardMonitor),
                new FrameworkPropertyMetadata(OnKeyPressedConnectorChanged));

        private static KeyPressedEventConnector GetKeyPressedConnector(UIElement element)
        {
            return (KeyPressedEventConnector)element.GetValue(KeyPressedConnectorProperty);
        }

        public static void SetKeyPressedConnector(UIElement element, KeyPressedEventConnector value)
        {
            element.SetValue(KeyPressedConnectorProperty, value);
        }

        private static void OnKeyPressedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            void OnKeyDown(object sender, RoutedEventArgs routedArgs)
            {
                var args = (KeyEventArgs)routedArgs;
                // Wraps the raw KeyEventArgs so the view model sees every KeyDown, not only
                // Escape.
                GetKeyPressedConnector((UIElement)sender)?.ExecuteHandler(new KeyPressedConnectorEventArgs(args));
            }

            UIElement element = (UIElement)target;
            if (e.NewValue != null)
            {
                element.AddHandler(UIElement.KeyDownEvent, new RoutedEventHandler(OnKeyDown), true);
            }
            if (e.OldValue != null)
            {
                element.RemoveHandler(UIElement.KeyDownEvent, new RoutedEventHandler(OnKeyDown));
            }
        }

        public static readonly DependencyProperty UpdateOnEnterKeyPressedProperty =
            DependencyProperty.RegisterAttached(
                "UpdateOnEnterKeyPressed",
                typeof(bool),
                typeof(KeyboardMonitor),
                new FrameworkPropertyMetadata(OnUpdateOnEnterKeyPressedPropertyChanged));

        public static bool GetUpdateOnEnterKeyPressed(FrameworkElement element)
        {
            return (bool)element.GetValue(UpdateOnEnterKeyPressedProperty);
        }

        public static void SetUpdateOnEnterKeyPressed(FrameworkElement element, bool value)
        {
            element.SetValue(UpdateOnEnterKeyPressedProperty, value);
        }

        private static readonly RoutedEventHandler KeyDownHandler_UpdateOnEnterKeyPressed =
            OnKeyDown_UpdateOnEnterKeyPressed;

        private static void OnUpdateOnEnterKeyPressedPropertyChanged(
            DependencyObject target,
            DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements are ignored rather than throwing.
            var element = target as FrameworkElement;
            if (element != null)
            {
                // True registers the handler and false removes it, so the flag can be toggled at
                // runtime.
                if ((bool)e.NewValue)
                {
                    element.AddHandler(UIElement.KeyDownEvent, KeyDownHandler_UpdateOnEnterKeyPressed, true);
                }
                else
                {
                    element.RemoveHandler(UIElement.KeyDownEvent, KeyDownHandler_UpdateOnEnterKeyPressed);
                }
            }
        }

        private static void OnKeyDown_UpdateOnEnterKeyPressed(object sender, RoutedEventArgs e)
        {
            var keyEventArgs = (KeyEventArgs)e;
            if (keyEventArgs.Key == Key.Return || keyEventArgs.Key == Key.Return)
            {
                // Looks at the element focused within the sender's focus scope, so the handler can
                // sit on a container and still act on the TextBox the user is typing in.
                var control = FocusManager.GetFocusedElement(FocusManager.GetFocusScope((DependencyObject)sender)) as TextBox;

                if (control != null)
                {
                    // Falls back to the nearest ComboBox's Text binding when the TextBox itself
                    // has no Text binding, as with the text box inside an editable ComboBox.
                    var expr = control.GetBindingExpression(TextBox.TextProperty) ??
                               control.FirstAncestorOfType<ComboBox>(true)?.GetBindingExpression(ComboBox.TextProperty);
                    // UpdateSource pushes the typed text to the view model immediately instead of
                    // waiting for the binding's usual trigger, such as losing focus.
                    expr?.UpdateSource();
                }
            }
        }
    }

    public class KeyPressedEventConnector : ViewEventConnector<KeyPressedConnectorEventArgs>
    {
        /// <summary>
        /// The handler is handed to the base connector, which the key-pressed callback invokes with
        /// one KeyPressedConnectorEventArgs per key press.
        /// </summary>
        public KeyPressedEventConnector(Action<KeyPressedConnectorEventArgs> keyPressedHandler) : base(keyPressedHandler)
        {
        }
    }

    public class KeyPressedConnectorEventArgs
    {
        public KeyPressedConnectorEventArgs(KeyEventArgs keyEventArgs)
        {
            KeyEventArgs = keyEventArgs;
        }

        /// <summary>
        /// This is the same KeyEventArgs instance that WPF raised, so the handler reads the key
        /// from it and can set Handled on the routed event.
        /// </summary>
        public KeyEventArgs KeyEventArgs { get; }
    }
}
