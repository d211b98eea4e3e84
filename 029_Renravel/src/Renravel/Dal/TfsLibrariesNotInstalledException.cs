namespace Renravel.Dal
{
    #region Using

    using System;
    using System.Runtime.CompilerServices;

    #endregion

    /// <summary>
    /// Serializable, together with the protected serialization constructor, lets the exception
    /// cross AppDomain or remoting boundaries. A subclass that adds fields must serialize them
    /// itself.
    /// </summary>
    [Serializable]
    public class TfsLibrariesNotInstalledException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TfsLibrariesNotInstalledException"/> class
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsLibrariesNotInstalledException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsLibrariesNotInstalledException"/> class
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsLibrariesNotInstalledException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsLibrariesNotInstalledException"/> class
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TfsLibrariesNotInstalledException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsLibrariesNotInstalledException"/> class
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected TfsLibrariesNotInstalledException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
