/*
 * Exception type for an invalid diagram, with the usual ApplicationException constructors plus the
 * protected serialization constructor that goes with the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace MiriRa.Process
{
    [Serializable]
    public class InvalidDiagramException : ApplicationException
    {
        public InvalidDiagramException() { }
        public InvalidDiagramException(string message) : base(message) { }
        public InvalidDiagramException(string message, Exception innerException) : base(message, innerException) { }
        protected InvalidDiagramException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}
