using System;
using System.Runtime.Serialization;

namespace Renravel.Utility.TeamFoundation.Exceptions
{
    /// <summary>
    /// Represents an exception when a collection was defined in DBconfig library.
    /// </summary>
    [Serializable]
    public class LibraryAlreadyDefinedException : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public LibraryAlreadyDefinedException()
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// This exception derives from Exception, unlike the others here which derive from
        /// ApplicationException, so a handler for ApplicationException will not catch it.
        /// </summary>
        public LibraryAlreadyDefinedException(string message)
            : base(message)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// The inner exception carries the cause. The protected serialization constructor lets the
        /// type pass through serialization, in line with the Serializable attribute.
        /// </summary>
        public LibraryAlreadyDefinedException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Intentionally left empty.
        }
        //
        // This constructor is needed for serialization.
        //

        /// <summary>
        /// Created to satisfy FxCouvert rule.
        /// </summary>
        protected LibraryAlreadyDefinedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Intentionally left empty.
        }

    }
}
