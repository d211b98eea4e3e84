/*
 * Exception for data loss. It is always built with a message and an inner exception, and the
 * protected constructor lets it be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace VelroLor.DataMaintenance
{
    [Serializable]
    public class DataLossException : ApplicationException
    {
        #region Constructors
        public DataLossException(string message, Exception innerException) : base(message, innerException) { }

        protected DataLossException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
