using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Utility;

namespace Renravel.Common.Identifiers
{
  /// <summary>
  /// All underlying null values are wrapped into this object.
  /// </summary>
  /// <seealso cref="Identifier" />
  public sealed class NullIdentifier : Identifier
  {
    /// <summary>
    /// Shared instance; the implicit public constructor still allows others, but all instances
    /// compare equal because Value is constant.
    /// </summary>
    private static readonly NullIdentifier empty = new NullIdentifier();

    /// <summary>
    /// Gets the empty <seealso cref="NullIdentifier"/> instance.
    /// </summary>
    /// <value>The identifier.</value>
    public static NullIdentifier Empty
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => empty;
    }

    /// <summary>
    /// Human readable representation of the identifier.
    /// </summary>
    public override string Value
    {
      // Identifier.Parse matches this exact text to return Empty, so changing it changes which
      // strings parse to NullIdentifier.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => "[null-id]";
    }

    /// <summary>
    /// Creates the string representation of the identifier.
    /// </summary>
    /// <returns>The string value.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      return Value;
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="other">Another object to compare to.</param>
    /// <returns>
    /// 	<c>true</c> if <paramref name="other" /> and this instance are the same type and represent the same value; otherwise, <c>false</c>.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(NullIdentifier other)
    {
      // other must not be null; a direct call with null throws, and only the object overload
      // checks for null.
      return string.Equals(Value, other.Value);
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool Equals(object other)
    {
      if (other is null)
        return false;

      return (other is NullIdentifier) && Equals((NullIdentifier) other);
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override int GetHashCode()
    {
      // Value is a constant, so every instance has the same hash code, in line with Equals.
      return Value == null ? 0 : Value.GetHashCode();
    }
  }
}
