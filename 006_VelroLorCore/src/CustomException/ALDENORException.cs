/*
 * Root for the exceptions here; catching it catches each of them, and message and cause pass to
 * ApplicationException.
 */
using System;

namespace VelroLor.Core.CustomException
{
    /// <summary>
    /// Base ALDENOR exception class
    /// </summary>
    public class ALDENORException : ApplicationException
    {
        public ALDENORException()
        {
        }

        public ALDENORException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
