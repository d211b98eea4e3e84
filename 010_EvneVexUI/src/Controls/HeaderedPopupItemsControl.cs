/*
 * Headered items control that shows its items in a template popup named PART_Popup, with the open
 * state kept in the two-way IsDropDownOpen property. Opening captures the mouse for the control's
 * subtree. Class handlers for lost capture and for presses outside the captured element close the
 * drop-down once capture leaves the control and its popup, and re-take capture when a descendant
 * drops it while nothing else holds it. An open request made before the control is loaded is
 * coerced to false and retried after Loaded. DropDownOpened fires from the property change, and
 * DropDownClosed fires from the popup's Closed event, or directly when the template has no popup.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace EvneVex.UI.Controls
{
    [TemplatePart(Name = PopupPartName, Type = typeof(Popup))]
    public class HeaderedPopupItemsControl : HeaderedItemsControl
    {
        /// <summary>
        /// A single boxed false, reused as the default and as the coerced value.
        /// </summary>
        private static readonly object BoxedFalse = false;

        protected const string PopupPartName = "PART_Popup";

        public static readonly DependencyProperty IsDropDownOpenProperty;
        /// <summary>
        /// MaxDropDownHeight defaults to a third of the primary screen height, read once when the
        /// type is initialized.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty;

        /// <summary>
        /// Native Win32 call that reports the window holding mouse capture in the calling thread,
        /// or IntPtr.Zero when none does.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetCapture();

        private Popup DropDownPopup { get; set; }

        static HeaderedPopupItemsControl()
        {
            IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(HeaderedPopupItemsControl),
                new FrameworkPropertyMetadata(BoxedFalse, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged, CoerceIsDropDownOpen));

            MaxDropDownHeightProperty = DependencyProperty.Register(nameof(MaxDropDownHeight), typeof(double), typeof(HeaderedPopupItemsControl),
                new PropertyMetadata(SystemParameters.PrimaryScreenHeight / 3));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderedPopupItemsControl),
                new FrameworkPropertyMetadata(typeof(HeaderedPopupItemsControl)));

            // Class handlers run for every instance, so no per-instance subscription is needed.
            EventManager.RegisterClassHandler(typeof(HeaderedPopupItemsControl), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
            EventManager.RegisterClassHandler(typeof(HeaderedPopupItemsControl), Mouse.PreviewMouseDownOutsideCapturedElementEvent, new MouseButtonEventHandler(OnPreviewMouseDownOutsideCapturedElementEvent));
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public double MaxDropDownHeight
        {
            get => (double)GetValue(MaxDropDownHeightProperty);
            set => SetValue(MaxDropDownHeightProperty, value);
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (HeaderedPopupItemsControl)d;
            var newValue = (bool)e.NewValue;
            if (newValue)
            {
                // SubTree capture still lets children inside the control receive mouse input,
                // while presses elsewhere raise PreviewMouseDownOutsideCapturedElement.
                Mouse.Capture(control, CaptureMode.SubTree);
                control.OnDropDownOpened(EventArgs.Empty);
            }
            else
            {
                // On close, focus is pulled back onto the control if it was inside, so it is not
                // left in the closing popup.
                if (control.IsKeyboardFocusWithin)
                {
                    control.Focus();
                }
                if (control.HasCapture)
                {
                    Mouse.Capture(null);
                }
                // Without a popup part no Closed event arrives, so DropDownClosed is raised here
                // instead.
                if (control.DropDownPopup == null)
                {
                    control.OnDropDownClosed(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Opening is refused until the control is loaded. The request is remembered by a Loaded
        /// handler, and the base value stays true, so a later coercion can succeed.
        /// </summary>
        private static object CoerceIsDropDownOpen(DependencyObject d, object value)
        {
            if ((bool)value)
            {
                var headeredPoupItemsControl = (HeaderedPopupItemsControl)d;
                if (!headeredPoupItemsControl.IsLoaded)
                {
                    headeredPoupItemsControl.RegisterToOpenOnLoad();
                    return BoxedFalse;
                }
            }
            return value;
        }

        private bool HasCapture => Mouse.Captured == this;

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        protected virtual void OnDropDownOpened(EventArgs e) => DropDownOpened?.Invoke(this, e);
        protected virtual void OnDropDownClosed(EventArgs e) => DropDownClosed?.Invoke(this, e);

        private void OnPopupClosed(object source, EventArgs e) => OnDropDownClosed(EventArgs.Empty);

        /// <summary>
        /// The old popup's handler is removed before the new template part is hooked up, so
        /// reapplying the template does not leave a stale popup able to raise DropDownClosed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (DropDownPopup != null)
            {
                DropDownPopup.Closed -= OnPopupClosed;
            }
            DropDownPopup = GetTemplateChild(PopupPartName) as Popup;
            if (DropDownPopup != null)
            {
                DropDownPopup.Closed += OnPopupClosed;
            }
        }

        private void Close()
        {
            if (IsDropDownOpen)
            {
                // SetCurrentValue closes the drop-down without replacing a binding on
                // IsDropDownOpen.
                SetCurrentValue(IsDropDownOpenProperty, false);
            }
        }

        private void RegisterToOpenOnLoad() => Loaded += OpenOnLoad;

        /// <summary>
        /// Queues re-coercion at Input priority. CoerceIsDropDownOpen runs again against the stored
        /// true and now passes because IsLoaded is set, which opens the drop-down through
        /// OnIsDropDownOpenChanged.
        /// </summary>
        private void OpenOnLoad(object sender, RoutedEventArgs e) =>
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new DispatcherOperationCallback(param =>
            {
                CoerceValue(IsDropDownOpenProperty);
                return null;
            }), null);

        /// <summary>
        /// Releasing capture here raises LostMouseCapture, whose handler then closes the drop-down.
        /// </summary>
        private static void OnPreviewMouseDownOutsideCapturedElementEvent(object sender, MouseButtonEventArgs e)
        {
            var control = (HeaderedPopupItemsControl)sender;
            if (control.HasCapture)
            {
                control.ReleaseMouseCapture();
            }
        }

        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            var control = (HeaderedPopupItemsControl)sender;
            // Nothing happens while the control still holds capture.
            if (Mouse.Captured != control)
            {
                // Capture lost by the control itself closes it, unless the new captor is inside
                // the control or its popup.
                if (e.OriginalSource == control)
                {
                    if (Mouse.Captured == null || !IsDescendant(control, Mouse.Captured as DependencyObject))
                    {
                        control.Close();
                    }
                }
                else if (IsDescendant(control, e.OriginalSource as DependencyObject))
                {
                    if (control.IsDropDownOpen)
                    {
                        if (Mouse.Captured == null && GetCapture() == IntPtr.Zero)
                        {
                            Mouse.Capture(control, CaptureMode.SubTree);
                            e.Handled = true;
                        }
                        else if (Mouse.Captured == null || !IsDescendant(control, Mouse.Captured as DependencyObject))
                        {
                            control.Close();
                        }
                    }
                }
                else
                {
                    // Capture loss from an unrelated element closes the drop-down.
                    control.Close();
                }
            }
        }

        /// <summary>
        /// Walks up from node and returns true on reaching reference. At a PopupRoot, found by type
        /// name, it jumps to the owning Popup's logical parent, or to its PlacementTarget, so
        /// content shown in the popup counts as inside the control.
        /// </summary>
        private static bool IsDescendant(DependencyObject reference, DependencyObject node)
        {
            var isDescendant = false;
            while (node is not null)
            {
                if (node == reference)
                {
                    isDescendant = true;
                    break;
                }
                else if (node is FrameworkElement fe && fe.DependencyObjectType.Name == "PopupRoot")
                {
                    node = fe.Parent is Popup popup ? popup.Parent ?? popup.PlacementTarget : null;
                }
                else
                {
                    node = FindParent(node);
                }
            }
            return isDescendant;
        }

        /// <summary>
        /// Visuals and 3D visuals return their visual parent. A ContentElement returns its content
        /// parent, or failing that the logical parent when it is a FrameworkContentElement.
        /// Anything else returns null.
        /// </summary>
        internal static DependencyObject FindParent(DependencyObject o)
        {
            DependencyObject v = o as System.Windows.Media.Visual;
            if (v is null)
            {
                v = o as System.Windows.Media.Media3D.Visual3D;
            }
            if (v is null && o is ContentElement ce)
            {
                o = ContentOperations.GetParent(ce);
                if (o is not null)
                {
                    return o;
                }
                return (ce as FrameworkContentElement)?.Parent;
            }
            return v is null ? null : VisualTreeHelper.GetParent(v);
        }
    }
}
