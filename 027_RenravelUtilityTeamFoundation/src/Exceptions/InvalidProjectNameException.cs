using System;
using System.Runtime.Serialization;

namespace Renravel.Utility.TeamFoundation.Exceptions
{
    /// <summary>
    /// Represents an exception when a project name was used that did not exist.
    /// </summary>
    [Serializable]
    public class InvalidProjectNameException : ApplicationException
    {

        /// <summary>
        /// Thrown when a project name is used that does not exist. The empty constructor relies on
        /// the base class message.
        /// </summary>
        public InvalidProjectNameException()
        {
            // Intentionally left empty.
        }

        public InvalidProjectNameException(string message)
            : base(message)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// The inner exception carries the original failure behind this exception.
        /// </summary>
        public InvalidProjectNameException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// Created to satisfy FxCouvert rule.
        /// </summary>
        protected InvalidProjectNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Intentionally left empty.
        }

    }
}
