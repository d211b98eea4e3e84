using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Renravel.Common.Exception
{
  /// <summary>
  /// Represents a problem of networking connectivity.
  /// </summary>
  [Serializable]
  public class LocationOfflineException : ApplicationException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="LocationOfflineException"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public LocationOfflineException()
        : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LocationOfflineException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public LocationOfflineException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LocationOfflineException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public LocationOfflineException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LocationOfflineException"/> class.
    /// </summary>
    /// <param name="info">The holder of serialized data.</param>
    /// <param name="context">The context of serialization process.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected LocationOfflineException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
