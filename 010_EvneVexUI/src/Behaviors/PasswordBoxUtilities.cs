/*
 * Lets a view model pull a PasswordBox's current SecurePassword on demand. When a
 * ViewFuncConnector is attached, its ExecuteHandler becomes a lambda that reads that box, and a
 * replaced connector has its handler cleared so it no longer reaches the box.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace EvneVex.UI.Behaviors
{
    public static class PasswordBoxUtilities
    {
        public static readonly DependencyProperty GetPasswordConnectorProperty = DependencyProperty.RegisterAttached(
            "GetPasswordConnector", typeof(ViewFuncConnector<SecureString>), typeof(PasswordBoxUtilities),
            new FrameworkPropertyMetadata(OnGetPasswordConnectorChanged));

        public static ViewFuncConnector<SecureString> GetGetPasswordConnector(PasswordBox pwdBox)
        {
            return (ViewFuncConnector<SecureString>)pwdBox.GetValue(GetPasswordConnectorProperty);
        }

        public static void SetGetPasswordConnector(PasswordBox target, ViewFuncConnector<SecureString> value)
        {
            target.SetValue(GetPasswordConnectorProperty, value);
        }

        private static void OnGetPasswordConnectorChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var pwdBox = (PasswordBox)target;

            if (e.OldValue is ViewFuncConnector<SecureString> oldConnector)
            {
                oldConnector.ExecuteHandler = null;
            }
            if (e.NewValue is ViewFuncConnector<SecureString> connector)
            {
                // The lambda captures the box rather than a value, so each call returns the
                // password as it is at call time, not at attach time.
                connector.ExecuteHandler = () => pwdBox.SecurePassword;
            }
        }
    }
}
