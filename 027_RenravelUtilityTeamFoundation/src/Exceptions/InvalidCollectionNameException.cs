using System;
using System.Runtime.Serialization;

namespace Renravel.Utility.TeamFoundation.Exceptions
{
    /// <summary>
    /// Represents an exception when a collection name was used that did not exist.
    /// </summary>
    [Serializable]
    public class InvalidCollectionNameException : ApplicationException
    {

        /// <summary>
        /// Thrown when a collection name is used that does not exist. The empty constructor leaves
        /// the message to the base class default.
        /// </summary>
        public InvalidCollectionNameException()
        {
            // Intentionally left empty.
        }

        public InvalidCollectionNameException(string message)
            : base(message)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// The inner exception keeps the original cause for callers that need more than the
        /// message.
        /// </summary>
        public InvalidCollectionNameException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// Created to satisfy FxCouvert rule.
        /// </summary>
        protected InvalidCollectionNameException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Intentionally left empty.
        }

    }
}
