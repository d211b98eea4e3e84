/*
 * Exposes PasswordBox state to bindings without exposing plain text. While
 * IsMonitoringPasswordChanges is true, read-only HasPassword and PasswordLength attached
 * properties are refreshed on each PasswordChanged. A PasswordChanged connector hands a view-model
 * action the SecurePassword from before and after each edit. The before-value is captured by
 * preview handlers for text input, key down and paste, which run ahead of the edit. It is stored
 * in a private attached property and read back when PasswordChanged fires afterwards. Handlers are
 * shared static delegates so that each add has a matching remove.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvneVex.UI.Behaviors
{
    public static class PasswordBoxMonitor
    {
        #region Property HasPassword

        /// <summary>
        /// Registered read-only: only holders of this key can set it, so bindings and outside code
        /// can read HasPassword but not write it.
        /// </summary>
        private static readonly DependencyPropertyKey HasPasswordPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "HasPassword", typeof(bool), typeof(PasswordBoxMonitor), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty HasPasswordProperty = HasPasswordPropertyKey.DependencyProperty;

        public static bool GetHasPassword(DependencyObject taret)
        {
            return (bool)taret.GetValue(HasPasswordProperty);
        }

        /// <summary>
        /// Writes through the private key, the only path that can change the read-only value.
        /// </summary>
        internal static void SetHasPassword(DependencyObject target, bool value)
        {
            target.SetValue(HasPasswordPropertyKey, value);
        }
        #endregion

        #region IsMonitoringPasswordChanges

        /// <summary>
        /// Turning this on subscribes the PasswordChanged handler; turning it off removes it.
        /// </summary>
        public static readonly DependencyProperty IsMonitoringPasswordChangesProperty = DependencyProperty.RegisterAttached(
            "IsMonitoringPasswordChanges", typeof(bool), typeof(PasswordBoxMonitor), new FrameworkPropertyMetadata(OnIsMonitoringPasswordChangesPropertyChanged));

        public static bool GetIsMonitoringPasswordChanges(DependencyObject target)
        {
            return (bool)target.GetValue(IsMonitoringPasswordChangesProperty);
        }

        public static void SetIsMonitoringPasswordChanges(DependencyObject target, bool value)
        {
            target.SetValue(IsMonitoringPasswordChangesProperty, value);
        }

        private static readonly RoutedEventHandler PasswordChangedHandler = new RoutedEventHandler(OnPasswordChanged);

        /// <summary>
        /// Enabling also computes the values immediately, so a password already in the box is
        /// reflected before any further edit.
        /// </summary>
        private static void OnIsMonitoringPasswordChangesPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var pwdBox = (PasswordBox)target;
            if ((bool)e.NewValue)
            {
                pwdBox.AddHandler(PasswordBox.PasswordChangedEvent, PasswordChangedHandler, true);
                UpdatePasswordMonitorProperties(pwdBox);
            }
            else
            {
                pwdBox.RemoveHandler(PasswordBox.PasswordChangedEvent, PasswordChangedHandler);
            }
        }

        /// <summary>
        /// Example: three characters give PasswordLength 3 and HasPassword true; an empty box gives
        /// 0 and false.
        /// </summary>
        private static void UpdatePasswordMonitorProperties(PasswordBox pwdBox)
        {
            pwdBox.SetValue(PasswordLengthPropertyKey, pwdBox.SecurePassword.Length);
            pwdBox.SetValue(HasPasswordPropertyKey, pwdBox.SecurePassword.Length >= 1);
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdatePasswordMonitorProperties((PasswordBox)sender);
        }

        #endregion

        #region TextChangedConnector

        /// <summary>
        /// Attaching a connector wires four hooks: the change itself, plus three preview sources
        /// that record the value before the change.
        /// </summary>
        public static readonly DependencyProperty PasswordChangedConnectorProperty =
            DependencyProperty.RegisterAttached("PasswordChangedConnector",
                typeof(PasswordChangedEventConnector), typeof(PasswordBoxMonitor),
                new FrameworkPropertyMetadata(OnTextChangedConnectorChanged));

        /// <summary>
        /// Kept as static delegates so RemoveHandler and RemovePastingHandler receive the same
        /// instances that were added.
        /// </summary>
        static readonly RoutedEventHandler TextChangedHandler_Connector = new RoutedEventHandler(OnTextChanged);
        static readonly TextCompositionEventHandler PreviewTextInput = OnPreviewTextInput;
        static readonly KeyEventHandler PreviewKeyDown = OnPreviewKeyDown;


        private static PasswordChangedEventConnector GetPasswordChangedConnector(DependencyObject target)
        {
            return (PasswordChangedEventConnector)target.GetValue(PasswordChangedConnectorProperty);
        }

        public static void SetPasswordChangedConnector(DependencyObject target, PasswordChangedEventConnector value)
        {
            target.SetValue(PasswordChangedConnectorProperty, value);
        }

        /// <summary>
        /// A non-null new value adds the hooks and a non-null old value removes them. All hooks
        /// pass true so they run even for events marked handled.
        /// </summary>
        private static void OnTextChangedConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = (PasswordBox)target;
            if (e.NewValue != null)
            {
                passwordBox.AddHandler(PasswordBox.PasswordChangedEvent, TextChangedHandler_Connector, true);
                passwordBox.AddHandler(UIElement.PreviewTextInputEvent, PreviewTextInput, true); // Need this call for handling IME case.
                passwordBox.AddHandler(UIElement.PreviewKeyDownEvent, PreviewKeyDown, true); // This call for dealing with removal
                // The pasting hook records the before-value for pastes as well.
                DataObject.AddPastingHandler(passwordBox, PastingHandler);
            }

            if (e.OldValue != null)
            {
                passwordBox.RemoveHandler(PasswordBox.PasswordChangedEvent, TextChangedHandler_Connector);
                passwordBox.RemoveHandler(UIElement.PreviewTextInputEvent, PreviewTextInput);
                passwordBox.RemoveHandler(UIElement.PreviewKeyDownEvent, PreviewKeyDown);
                DataObject.RemovePastingHandler(passwordBox, PastingHandler);
            }
        }

        /// <summary>
        /// Runs after the edit: the stored snapshot becomes OldPassword and the box's current
        /// SecurePassword becomes NewPassword.
        /// </summary>
        private static void OnTextChanged(object sender, RoutedEventArgs e)
        {
            var target = (DependencyObject)sender;
            var newPassword = GetTextFromTarget(sender);
            // If the password changes without a preceding preview event, such as an assignment in
            // code, OldPassword is whatever was last captured, or null if nothing was.
            var args = new PasswordChangedConnectorEventArgs(GetPreviousPassword(target), newPassword);
            var connector = GetPasswordChangedConnector(target);

            connector?.ExecuteHandler(args);
        }

        static SecureString GetPreviousPassword(DependencyObject target)
        {
            return (SecureString)target.GetValue(PreviousPasswordProperty);
        }

        /// <summary>
        /// Public so callers can seed the before-value used as OldPassword for the next change.
        /// </summary>
        public static void SetPreviousPassword(DependencyObject target, SecureString value)
        {
            target.SetValue(PreviousPasswordProperty, value);
        }

        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            OnPreviewTextChanged(sender);
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            OnPreviewTextChanged(sender);
        }

        private static void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            OnPreviewTextChanged(sender);
        }

        /// <summary>
        /// Runs before the edit is applied, so the value saved here is the password as it was
        /// before the keystroke, text input or paste.
        /// </summary>
        private static void OnPreviewTextChanged(object sender)
        {
            var target = (DependencyObject)sender;
            var text = GetTextFromTarget(target);
            SetPreviousPassword(target, text);
        }

        static SecureString GetTextFromTarget(object sender)
        {
            return (sender as PasswordBox).SecurePassword;
        }
        #endregion

        #region TextLength

        /// <summary>
        /// Private store for the before-edit snapshot read by OnTextChanged.
        /// </summary>
        private static readonly DependencyProperty PreviousPasswordProperty =
            DependencyProperty.RegisterAttached("PreviousPassword", typeof(SecureString), typeof(PasswordBoxMonitor));

        /// <summary>
        /// Read-only length property with default 0, written only by
        /// UpdatePasswordMonitorProperties and SetTextLength.
        /// </summary>
        private static readonly DependencyPropertyKey PasswordLengthPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("PasswordLength", typeof(int), typeof(PasswordBoxMonitor), new FrameworkPropertyMetadata(0));

        public static readonly DependencyProperty PasswordLengthProperty = PasswordLengthPropertyKey.DependencyProperty;

        /// <summary>
        /// Returns the value of PasswordLengthProperty.
        /// </summary>
        public static int GetTextLength(DependencyObject taret)
        {
            return (int)taret.GetValue(PasswordLengthProperty);
        }

        internal static void SetTextLength(DependencyObject target, int value)
        {
            target.SetValue(PasswordLengthPropertyKey, value);
        }
        #endregion
    }
}
