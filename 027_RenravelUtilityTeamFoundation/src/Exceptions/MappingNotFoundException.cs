using System;
using System.Runtime.Serialization;

namespace Renravel.Utility.TeamFoundation.Exceptions
{
    /// <summary>
    /// Represents an exception when a mapping was provided that did not exist.
    /// </summary>
    [Serializable]
    public class MappingNotFoundException : ApplicationException
    {
        /// <summary>
        /// Thrown when a mapping is asked for that does not exist. The empty constructor uses the
        /// base class default message.
        /// </summary>
        public MappingNotFoundException()
        {
            // Intentionally left empty.
        }

        public MappingNotFoundException(string message)
            : base(message)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// The inner exception keeps the underlying cause.
        /// </summary>
        public MappingNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// Created to satisfy FxCouvert rule.
        /// </summary>
        protected MappingNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Intentionally left empty.
        }
    }
}
