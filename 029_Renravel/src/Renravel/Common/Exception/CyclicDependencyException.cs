using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Renravel.Common.Identifiers;

namespace Renravel.Common.Exception
{
  /// <summary>
  /// Exception thrown whenever cyclic dependencies is detected in the package.
  /// </summary>
  [Serializable]
  public class CyclicDependencyException : ApplicationException
  {
    /// <summary>
    /// The inner identifier.
    /// </summary>
    private readonly Identifier identifier;

    /// <summary>
    /// Gets the identifier causing the cyclic dependency.
    /// </summary>
    public Identifier Identifier
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => identifier;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CyclicDependencyException"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CyclicDependencyException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CyclicDependencyException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CyclicDependencyException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CyclicDependencyException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CyclicDependencyException(string message, System.Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CyclicDependencyException"/> class.
    /// </summary>
    /// <param name="identifier">The identifier causing the cyclic dependency.</param>
    /// <param name="message">The message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CyclicDependencyException(Identifier identifier, string message)
        : base(message)
    {
      // Only this constructor sets the identifier; every other constructor leaves Identifier null.
      // Neither Identifier nor Item is written by the serialization constructor, so both are lost
      // when the exception is deserialized.
      this.identifier = identifier;
    }

    /// <summary>
    /// Gets the item met again while following dependencies, when one was given.
    /// </summary>
    public object Item { get; }

    /// <summary>
    /// Sets Item and leaves Identifier null. An argument of static type Identifier picks the
    /// overload above instead; a string first argument binds here, because a string message cannot
    /// convert to Exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CyclicDependencyException(object item, string message)
        : base(message)
    {
      // Item is assigned nowhere else, so it is null for every other constructor.
      Item = item;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CyclicDependencyException"/> class.
    /// </summary>
    /// <param name="info">The holder of serialized data.</param>
    /// <param name="context">The context of serialization process.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected CyclicDependencyException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
  }
}
