using Microsoft.TeamFoundation.VersionControl.Client;
using System;
using System.Linq;

namespace Renravel.Utility.TeamFoundation.Events
{
    /// <summary>
    /// Represents event arguments for an error event.
    /// </summary>
    public class TfsErrorEventArgs : EventArgs
    {
        private readonly Exception exception;
        private readonly string formattedMessage;
        private string errorCode;

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception => this.exception;

        /// <summary>
        /// Gets the formatted message.
        /// </summary>
        public string FormattedMessage => this.formattedMessage;

        /// <summary>
        /// Gets the error code.
        /// </summary>
        public string ErrorCode => this.errorCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsErrorEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="formattedMessage">The formatted message.</param>
        public TfsErrorEventArgs(Exception exception, string formattedMessage)
        {
            this.exception = exception;
            this.formattedMessage = formattedMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsErrorEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="tfsFailure">The TFS failure.</param>
        public TfsErrorEventArgs(Exception exception, Failure tfsFailure)
        {
            this.exception = exception;
            this.formattedMessage = tfsFailure.GetFormattedMessage();
            this.errorCode = tfsFailure.Code;

            if (this.errorCode == null)
            {
                var warning = tfsFailure.Warnings.FirstOrDefault();

                if (warning != null)
                {
                    this.errorCode = Convert.ToString(warning.WarningType);
                }
            }
        }
    }
}
