using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Renravel.Common.Exception
{
  /// <summary>
  /// Represents an exception thrown during element building.
  /// </summary>
  [Serializable]
  public class BuildException : ApplicationException
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BuildException"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public BuildException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BuildException"/> class.
    /// </summary>
    /// <param name="info">The holder of serialized data.</param>
    /// <param name="context">The context of serialization process.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected BuildException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
