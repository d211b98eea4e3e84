using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Xilium.CefGlue;

namespace Renravel.UI.Common.UserControls.WebViewer
    {
    /// <summary>
    /// Class WpfCefBrowserHostControl.
    /// </summary>
    public class WpfCefBrowserHostControl : IDisposable
        {
        /// <summary>
        /// The browser
        /// </summary>
        private readonly WpfCefBrowser _browser;

        /// <summary>
        /// The host control
        /// </summary>
        private readonly Control _hostControl;

        /// <summary>
        /// The on got focus
        /// </summary>
        private RoutedEventHandler _onGotFocus;

        /// <summary>
        /// The on lost focus
        /// </summary>
        private RoutedEventHandler _onLostFocus;

        /// <summary>
        /// The on lost mouse capture
        /// </summary>
        private MouseEventHandler _onLostMouseCapture;

        /// <summary>
        /// The on mouse leave
        /// </summary>
        private MouseEventHandler _onMouseLeave;

        /// <summary>
        /// The on mouse move
        /// </summary>
        private MouseEventHandler _onMouseMove;

        /// <summary>
        /// The on mouse press
        /// </summary>
        private MouseButtonEventHandler _onMousePressed;

        /// <summary>
        /// The on mouse release
        /// </summary>
        private MouseButtonEventHandler _onMouseReleased;

        /// <summary>
        /// The on mouse wheel
        /// </summary>
        private MouseWheelEventHandler _onMouseWheel;

        /// <summary>
        /// The on preview key down
        /// </summary>
        private KeyEventHandler _onPreviewKeyDown;

        /// <summary>
        /// The on preview key up
        /// </summary>
        private KeyEventHandler _onPreviewKeyUp;

        /// <summary>
        /// The on preview text input
        /// </summary>
        private TextCompositionEventHandler _onPreviewTextInput;

        /// <summary>
        /// Gets or sets the element locator callback action.
        /// </summary>
        /// <value>The element locator callback action.</value>
        public Action<string> ElementLocatorCallbackAction { get; set; }

        /// <summary>
        /// Gets or sets the element locator script generator.
        /// </summary>
        /// <value>The element locator script generator.</value>
        public Func<Point, String> ElementLocatorScriptGenerator { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfCefBrowserHostControl" /> class.
        /// </summary>
        /// <param name="browser">The browser.</param>
        /// <param name="hostControl">The host control.</param>
        public WpfCefBrowserHostControl(WpfCefBrowser browser, Control hostControl)
            {
            _browser = browser;
            _hostControl = hostControl;
            // The default script walks from the element under the point up through every parent
            // and collects each non-empty id, innermost first, joined by commas. The last
            // expression, $ids, is the script's result. For example, point (12.7, 40.2) queries
            // elementFromPoint(12,40); a span with id "a" inside a div with id "b" yields "a,b".
            // It yields an empty string when nothing on that path has an id or nothing is under
            // the point.
            ElementLocatorScriptGenerator =
                point => "var $renravelElement = document.elementFromPoint(" + (int) point.X + "," + (int) point.Y +
                         ");var $ids=\"\";while($renravelElement != null){  if($renravelElement != undefined && typeof($renravelElement.id) === \"string\" && $renravelElement.id.length > 0){      $ids+=\",\" + $renravelElement.id;  }  $renravelElement=$renravelElement.parentElement;}if($ids.length > 0 ){$ids=$ids.substring(1);}$ids";
            }

        /// <summary>
        /// Gets the dispatcher.
        /// </summary>
        /// <value>The dispatcher.</value>
        public Dispatcher Dispatcher => _hostControl.Dispatcher;

        /// <summary>
        /// Gets the parent window.
        /// </summary>
        /// <value>The parent window.</value>
        public Window ParentWindow => FindVisualParent<Window>(_hostControl);

        /// <summary>
        /// Gets or sets the cursor.
        /// </summary>
        /// <value>The cursor.</value>
        public Cursor Cursor
            {
            get => _hostControl.Cursor;
            // The setter goes through the dispatcher so the browser can change the cursor from any
            // thread. The getter reads directly and needs the UI thread.
            set => SafeInvoke(DispatcherPriority.Normal, () => _hostControl.Cursor = value);
            }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
            {
            // Dispose only detaches the input handlers; it does not dispose the browser or the
            // host control. If AttachEventHandlers never ran, the fields are null and each removal
            // does nothing.
            _hostControl.GotFocus -= _onGotFocus;
            _hostControl.LostFocus -= _onLostFocus;
            _hostControl.LostMouseCapture -= _onLostMouseCapture;
            _hostControl.MouseLeave -= _onMouseLeave;
            _hostControl.MouseMove -= _onMouseMove;
            _hostControl.MouseDown -= _onMousePressed;
            _hostControl.MouseUp -= _onMouseReleased;
            _hostControl.MouseWheel -= _onMouseWheel;
            _hostControl.PreviewTextInput -= _onPreviewTextInput;
            _hostControl.PreviewKeyDown -= _onPreviewKeyDown;
            _hostControl.PreviewKeyUp -= _onPreviewKeyUp;
            }

        /// <summary>
        /// Points to screen.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>Point.</returns>
        public Point PointToScreen(Point point)
            {
            try
                {
                // WPF throws when the control is not connected to a presentation source. In that
                // case the point is returned unchanged, still relative to the control.
                return _hostControl.PointToScreen(point);
                }
            catch
                {
                    // ignored
                }
            return point;
            }

        /// <summary>
        /// Attaches the event handlers.
        /// </summary>
        /// <param name="browserHost">The browser host.</param>
        public void AttachEventHandlers(CefBrowserHost browserHost)
            {
            // Each handler is kept in a field so Dispose can remove the same delegate instance; a
            // lambda cannot be unsubscribed otherwise. This is meant to be called once: a second
            // call overwrites the fields, and Dispose removes only the latest set.
            _onGotFocus = (sender, eventArgs) => OnGotFocus(browserHost);
            _onLostFocus = (sender, eventArgs) => OnLostFocus(browserHost);
            _onLostMouseCapture = (sender, eventArgs) => OnLostMouseCapture(browserHost);
            _onMouseLeave = (sender, eventArgs) => OnMouseLeave(browserHost);
            _onMouseMove = (sender, eventArgs) => OnMouseMove(browserHost, eventArgs);
            // MouseDown is routed to OnMouseClicked, so element location can replace the forwarded
            // press.
            _onMousePressed = (sender, eventArgs) => OnMouseClicked(browserHost, eventArgs);
            _onMouseReleased = (sender, eventArgs) => OnMouseReleased(browserHost, eventArgs);
            _onMouseWheel = (sender, eventArgs) => OnMouseWheel(browserHost, eventArgs);
            _onPreviewTextInput = (sender, eventArgs) => OnPreviewTextInput(browserHost, eventArgs);
            _onPreviewKeyDown = (sender, eventArgs) => OnPreviewKeyDown(browserHost, eventArgs);
            _onPreviewKeyUp = (sender, eventArgs) => OnPreviewKeyUp(browserHost, eventArgs);

            _hostControl.GotFocus += _onGotFocus;
            _hostControl.LostFocus += _onLostFocus;
            _hostControl.LostMouseCapture += _onLostMouseCapture;
            _hostControl.MouseLeave += _onMouseLeave;
            _hostControl.MouseMove += _onMouseMove;
            _hostControl.MouseDown += _onMousePressed;
            _hostControl.MouseUp += _onMouseReleased;
            _hostControl.MouseWheel += _onMouseWheel;
            _hostControl.PreviewTextInput += _onPreviewTextInput;
            _hostControl.PreviewKeyDown += _onPreviewKeyDown;
            _hostControl.PreviewKeyUp += _onPreviewKeyUp;
            }

        /// <summary>
        /// Safes the invoke.
        /// </summary>
        /// <param name="priority">The priority.</param>
        /// <param name="actionToInvoke">The action to invoke.</param>
        /// <exception cref="ArgumentNullException">actionToInvoke</exception>
        public void SafeInvoke(DispatcherPriority priority, Action actionToInvoke)
            {
            if (actionToInvoke == null)
                {
                throw new ArgumentNullException(nameof(actionToInvoke));
                }
            // This runs inline when there is no WPF Application or the caller is already on the
            // dispatcher thread. Otherwise Dispatcher.Invoke is synchronous and blocks the caller
            // until the action finishes.
            if (System.Windows.Application.Current == null || System.Threading.Thread.CurrentThread == Dispatcher.Thread)
                {
                actionToInvoke();
                return;
                }
            Dispatcher.Invoke(priority, actionToInvoke);
            }

        /// <summary>
        /// Finds the visual parent.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="o">The o.</param>
        /// <returns>T.</returns>
        private static T FindVisualParent<T>(DependencyObject o) where T : DependencyObject
            {
            // The search starts at the parent, so o itself is never returned. It yields null when
            // no ancestor of type T exists.
            var parent = VisualTreeHelper.GetParent(o);
            if (parent == null)
                {
                return null;
                }
            if (parent is T casted)
                {
                return casted;
                }
            return FindVisualParent<T>(parent);
            }

        /// <summary>
        /// Gets the mouse button flags.
        /// </summary>
        /// <returns>CefEventFlags.</returns>
        private static CefEventFlags GetMouseButtonFlags()
            {
            var result = default(CefEventFlags);
            // Button state is read from the mouse device at call time, not from the event, so a
            // drag reports every button currently held.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                result |= CefEventFlags.LeftMouseButton;
                }
            if (Mouse.MiddleButton == MouseButtonState.Pressed)
                {
                result |= CefEventFlags.MiddleMouseButton;
                }
            if (Mouse.RightButton == MouseButtonState.Pressed)
                {
                result |= CefEventFlags.RightMouseButton;
                }
            return result;
            }

        /// <summary>
        /// Gets the keyboard button flags.
        /// </summary>
        /// <returns>CefEventFlags.</returns>
        private static CefEventFlags GetKeyboardButtonFlags()
            {
            var result = default(CefEventFlags);
            // Only Alt, Control and Shift are mapped; the Windows key is not reported.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                {
                result |= CefEventFlags.AltDown;
                }
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                result |= CefEventFlags.ControlDown;
                }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                result |= CefEventFlags.ShiftDown;
                }
            return result;
            }

        /// <summary>
        /// Called when [preview text input].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="eventArgs">The <see cref="TextCompositionEventArgs" /> instance containing the event data.</param>
        private void OnPreviewTextInput(CefBrowserHost o, TextCompositionEventArgs eventArgs)
            {
            if (o != null)
                {
                var text = eventArgs.Text;
                // Each UTF-16 code unit is sent as its own Char event, so a surrogate pair arrives
                // as two events.
                for (var i = 0; i < text.Length; i++)
                    {
                    var c = text[i];
                    var keyEvent = new CefKeyEvent
                        {
                        EventType = CefKeyEventType.Char, WindowsKeyCode = c, Modifiers = GetKeyboardButtonFlags()
                        };
                    o.SendKeyEvent(keyEvent);
                    }
                }
            // Marking the input handled stops WPF text controls from also receiving the text.
            eventArgs.Handled = true;
            }

        /// <summary>
        /// Called when [preview key up].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="eventArgs">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void OnPreviewKeyUp(CefBrowserHost o, KeyEventArgs eventArgs)
            {
            if (o != null)
                {
                var keyEvent = new CefKeyEvent
                    {
                    EventType = CefKeyEventType.KeyUp,
                    WindowsKeyCode = KeyInterop.VirtualKeyFromKey(eventArgs.Key == Key.System
                        ? eventArgs.SystemKey
                        : eventArgs.Key),
                    NativeKeyCode = 0,
                    IsSystemKey = eventArgs.Key == Key.System,
                    Modifiers = GetKeyboardButtonFlags()
                    };
                o.SendKeyEvent(keyEvent);
                }
            // Left unhandled so WPF keeps processing the key, including raising the text input
            // that supplies the Char events.
            eventArgs.Handled = false;
            }

        /// <summary>
        /// Called when [preview key down].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="eventArgs">The <see cref="KeyEventArgs" /> instance containing the event data.</param>
        private void OnPreviewKeyDown(CefBrowserHost o, KeyEventArgs eventArgs)
            {
            if (o != null)
                {
                var keyEvent = new CefKeyEvent
                    {
                    EventType = CefKeyEventType.RawKeyDown,
                    WindowsKeyCode = KeyInterop.VirtualKeyFromKey(eventArgs.Key == Key.System
                        ? eventArgs.SystemKey
                        : eventArgs.Key),
                    NativeKeyCode = 0,
                    IsSystemKey = eventArgs.Key == Key.System,
                    Modifiers = GetKeyboardButtonFlags()
                    };
                o.SendKeyEvent(keyEvent);
                }
            // Left unhandled so WPF still raises PreviewTextInput for this key.
            eventArgs.Handled = false;
            }

        /// <summary>
        /// Called when [lost mouse capture].
        /// </summary>
        /// <param name="o">The o.</param>
        private void OnLostMouseCapture(CefBrowserHost o)
            {
            o?.SendCaptureLostEvent();
            }

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="o">The o.</param>
        private void OnMouseLeave(CefBrowserHost o)
            {
            if (o != null)
                {
                    // The coordinates are ignored in practice; the mouseLeave flag passed below is
                    // what tells the browser the pointer left.
                    var @event = new CefMouseEvent {X = 0, Y = 0, Modifiers = GetMouseButtonFlags()};
                o.SendMouseMoveEvent(@event, true);
                }
            }

        /// <summary>
        /// Called when [lost focus].
        /// </summary>
        /// <param name="o">The o.</param>
        private void OnLostFocus(CefBrowserHost o)
            {
            if (o != null)
                {
                o.SendFocusEvent(false);
                }
            }

        /// <summary>
        /// Called when [got focus].
        /// </summary>
        /// <param name="o">The o.</param>
        private void OnGotFocus(CefBrowserHost o)
            {
            if (o != null)
                {
                o.SendFocusEvent(true);
                }
            }

        /// <summary>
        /// Called when [mouse wheel].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="mouseWheelEventArgs">The <see cref="MouseWheelEventArgs" /> instance containing the event data.</param>
        private void OnMouseWheel(CefBrowserHost o, MouseWheelEventArgs mouseWheelEventArgs)
            {
            if (o != null)
                {
                var mousePoint = mouseWheelEventArgs.GetPosition(_hostControl);
                // Casting truncates toward zero, so 10.9 becomes 10. No modifier flags are set for
                // wheel events.
                var mouseEvent = new CefMouseEvent {X = (int) mousePoint.X, Y = (int) mousePoint.Y};
                // Only vertical scrolling is forwarded, so the horizontal delta is 0. WPF's Delta
                // is 120 per notch, in Windows wheel units.
                o.SendMouseWheelEvent(mouseEvent, 0, mouseWheelEventArgs.Delta);
                }
            mouseWheelEventArgs.Handled = true;
            }

        /// <summary>
        /// Called when [mouse pressed].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="mouseButtonEventArgs">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnMousePressed(CefBrowserHost o, MouseButtonEventArgs mouseButtonEventArgs)
            {
            if (o != null)
                {
                // Rule for this method: capture keeps later moves and the release routed to this
                // control even outside its bounds until ReleaseMouseCapture runs.
                _hostControl.CaptureMouse();
                Keyboard.Focus(_hostControl);
                var mousePoint = mouseButtonEventArgs.GetPosition(_hostControl);
                var mouseEvent = new CefMouseEvent
                    {X = (int) mousePoint.X, Y = (int) mousePoint.Y, Modifiers = GetMouseButtonFlags()};
                switch (mouseButtonEventArgs.ChangedButton)
                    {
                    case MouseButton.Left:
                        o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Left, false, 2);
                        break;
                    case MouseButton.Middle:
                        o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Middle, false, 2);
                        break;
                    case MouseButton.Right:
                        o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Right, false, 2);
                        break;
                    }
                }
            mouseButtonEventArgs.Handled = true;
            }

        /// <summary>
        /// Called when [mouse released].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="mouseButtonEventArgs">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnMouseReleased(CefBrowserHost o, MouseButtonEventArgs mouseButtonEventArgs)
            {
            if (o != null)
                {
                var mousePoint = mouseButtonEventArgs.GetPosition(_hostControl);
                var mouseEvent = new CefMouseEvent
                    {X = (int) mousePoint.X, Y = (int) mousePoint.Y, Modifiers = GetMouseButtonFlags()};
                switch (mouseButtonEventArgs.ChangedButton)
                    {
                    case MouseButton.Left:
                        // The release is sent with clickCount 1 and mouseUp true, for each of the
                        // three buttons.
                        o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Left, true, 1);
                        break;
                    case MouseButton.Middle:
                        o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Middle, true, 1);
                        break;
                    case MouseButton.Right:
                        o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Right, true, 1);
                        break;
                    }
                // Releasing capture raises LostMouseCapture, which forwards a capture-lost event
                // to the browser after the button-up.
                _hostControl.ReleaseMouseCapture();
                }
            mouseButtonEventArgs.Handled = true;
            }

        /// <summary>
        /// Called when [mouse clicked].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="mouseButtonEventArgs">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OnMouseClicked(CefBrowserHost o, MouseButtonEventArgs mouseButtonEventArgs)
            {
            if (o != null)
                {
                // Capture keeps moves and the release routed to this control until OnMouseReleased
                // frees it. Keyboard focus makes key and text events reach the host and raises
                // GotFocus, which tells the browser it has focus.
                _hostControl.CaptureMouse();
                Keyboard.Focus(_hostControl);
                var mousePoint = mouseButtonEventArgs.GetPosition(_hostControl);
                var mouseEvent = new CefMouseEvent
                    {X = (int) mousePoint.X, Y = (int) mousePoint.Y, Modifiers = GetMouseButtonFlags()};
                var eventSent = false;
                // When both the callback and the generator are set and the script is not blank,
                // the press only runs the script and is not forwarded to the browser. Otherwise
                // the press goes to the browser as a normal single click.
                if (ElementLocatorCallbackAction != null && ElementLocatorScriptGenerator != null)
                    {
                    var script = ElementLocatorScriptGenerator.Invoke(new Point(mousePoint.X, mousePoint.Y));
                    if (!String.IsNullOrWhiteSpace(script))
                        {
                        // The result callback may run off the UI thread, so SafeInvoke hands it to
                        // the host control's dispatcher before the user callback touches WPF
                        // objects.
                        _browser.ExecuteJavaScript(script,
                            (elementInformationValues) =>
                                { SafeInvoke(DispatcherPriority.Normal, () => ElementLocatorCallbackAction(elementInformationValues)); });
                        eventSent = true;
                        }
                    }
                if (!eventSent)
                    {
                    switch (mouseButtonEventArgs.ChangedButton)
                        {
                        case MouseButton.Left:
                            // Sent as a single press, with mouseUp false, so it pairs with the
                            // release in OnMouseReleased.
                            o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Left, false, 1);
                            break;
                        case MouseButton.Middle:
                            o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Middle, false, 1);
                            break;
                        case MouseButton.Right:
                            o.SendMouseClickEvent(mouseEvent, CefMouseButtonType.Right, false, 1);
                            break;
                        }
                    }
                }
            mouseButtonEventArgs.Handled = true;
            }

        /// <summary>
        /// Called when [mouse moved].
        /// </summary>
        /// <param name="o">The o.</param>
        /// <param name="mouseEventArgs">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
        private void OnMouseMove(CefBrowserHost o, MouseEventArgs mouseEventArgs)
            {
            if (o != null)
                {
                // Positions are relative to the host control and are truncated to whole units, so
                // 3.6 becomes 3. While the mouse is captured, they can be negative or beyond the
                // control's size.
                var mousePoint = mouseEventArgs.GetPosition(_hostControl);
                var mouseEvent = new CefMouseEvent
                    {X = (int) mousePoint.X, Y = (int) mousePoint.Y, Modifiers = GetMouseButtonFlags()};
                o.SendMouseMoveEvent(mouseEvent, false);
                }
            // Marked handled so elements further along the route do not also react to pointer
            // input meant for the browser.
            mouseEventArgs.Handled = true;
            }
        }
    }
