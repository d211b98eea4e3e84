using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Renravel.Common.Identifiers;

namespace Renravel.Common.Exception
{
  /// <summary>
  /// Exception thrown whenever a required dependency is missing in the package.
  /// </summary>
  [Serializable]
  public class MissingDependencyException : ApplicationException
  {
    /// <summary>
    /// The inner identifier.
    /// </summary>
    private readonly Identifier identifier;

    /// <summary>
    /// Gets the identifier missing a source implementation.
    /// </summary>
    public Identifier Identifier => identifier;

    /// <summary>
    /// Initializes a new instance of the <see cref="MissingDependencyException"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MissingDependencyException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MissingDependencyException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MissingDependencyException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MissingDependencyException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MissingDependencyException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MissingDependencyException"/> class.
    /// </summary>
    /// <param name="identifier">Identifier of the missing dependency.</param>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MissingDependencyException(Identifier identifier, string message)
        : base(message)
    {
      // Only this constructor sets the identifier; the other constructors leave Identifier null.
      // The serialization constructor writes no field of its own, so Identifier is also null after
      // deserialization. Code reading Identifier from a caught exception must therefore handle
      // null.
      this.identifier = identifier;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MissingDependencyException"/> class.
    /// </summary>
    /// <param name="info">The holder of serialized data.</param>
    /// <param name="context">The context of serialization process.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected MissingDependencyException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
