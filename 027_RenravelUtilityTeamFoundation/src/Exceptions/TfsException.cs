using System;
using System.Runtime.Serialization;

namespace Renravel.Utility.TeamFoundation.Exceptions
{
    /// <summary>
    /// Represents an exception when invalid Team Foundation Server operations are attempted.
    /// </summary>
    [Serializable]
    public class TfsException : ApplicationException
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public TfsException()
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// TfsUtil.Try throws this only when no server is available to report the error to.
        /// </summary>
        public TfsException(string message)
            : base(message)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// TfsUtil passes "Error " plus the caller's message here and keeps the original exception
        /// as the inner exception.
        /// </summary>
        public TfsException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Intentionally left empty.
        }
        //
        // This constructor is needed for serialization.
        //

        protected TfsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Intentionally left empty.
        }

    }
}
