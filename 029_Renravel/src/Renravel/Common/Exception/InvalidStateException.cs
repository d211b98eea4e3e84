using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Renravel.Common.Exception
{
  /// <summary>
  /// Expcetion thrown when state the component is in does not allow the requested operation.
  /// </summary>
  [Serializable]
  public class InvalidStateException : ApplicationException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public InvalidStateException()
        : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public InvalidStateException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public InvalidStateException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InvalidStateException"/> class.
    /// </summary>
    /// <param name="info">The holder of serialized data.</param>
    /// <param name="context">The context of serialization process.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected InvalidStateException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
