using System;
using System.Runtime.Serialization;

namespace Renravel.Utility.TeamFoundation.Exceptions
{
    /// <summary>
    /// Represents an exception when a project was defined in DBConfig project.
    /// </summary>
    [Serializable]
    public class ProjectAlreadyDefinedException : ApplicationException
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public ProjectAlreadyDefinedException()
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// The message should name the project already defined. This type derives from
        /// ApplicationException, as most of its siblings do.
        /// </summary>
        public ProjectAlreadyDefinedException(string message)
            : base(message)
        {
            // Intentionally left empty.
        }

        /// <summary>
        /// The inner exception keeps the cause. The protected serialization constructor is kept for
        /// the Serializable attribute.
        /// </summary>
        public ProjectAlreadyDefinedException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Intentionally left empty.
        }
        //
        // This constructor is needed for serialization.
        //

        protected ProjectAlreadyDefinedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Intentionally left empty.
        }
    }
}
