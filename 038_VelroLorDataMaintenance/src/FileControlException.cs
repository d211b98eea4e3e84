/*
 * Exception for file-control failures. It carries only a message, and the protected constructor
 * lets it be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace VelroLor.DataMaintenance
{
    [Serializable]
    public class FileControlException : ApplicationException
    {
        #region Constructors
        public FileControlException(string message) : base(message) { }

        protected FileControlException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
