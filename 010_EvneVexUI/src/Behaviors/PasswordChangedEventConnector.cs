/*
 * Defines the connector and payload that PasswordBoxMonitor uses to give a view-model action the
 * SecurePassword values from before and after each PasswordBox change.
 */
using System.Security;

namespace EvneVex.UI.Behaviors
{
    public class PasswordChangedEventConnector : ViewEventConnector<PasswordChangedConnectorEventArgs>
    {
        public PasswordChangedEventConnector(System.Action<PasswordChangedConnectorEventArgs> executeHandler) : base(executeHandler)
        { }
    }

    public class PasswordChangedConnectorEventArgs
    {
        public PasswordChangedConnectorEventArgs(SecureString oldPassword, SecureString newPassword)
        {
            OldPassword = oldPassword;
            NewPassword = newPassword;
        }

        /// <summary>
        /// Null when no preview event has captured a before-value on this box.
        /// </summary>
        public SecureString OldPassword { get; }

        public SecureString NewPassword { get; }
    }
}
