using System;
using System.Runtime.Serialization;
namespace Debugging
{
    /// <summary>
    /// Indicates that a debug API had been reentered and is not in a valid state.
    /// </summary>
    [Serializable]
    public class DebuggerReentryException : System.ApplicationException
    {
        /// <summary>
        /// Constructs a new error.
        /// </summary>
        public DebuggerReentryException()
        {
        }

        /// <summary>
        /// Constructs a new error with a message.
        /// </summary>
        public DebuggerReentryException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructs a new error with a message and inner exception.
        /// </summary>
        public DebuggerReentryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructs a new error from serialized data.
        /// </summary>
        protected DebuggerReentryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
