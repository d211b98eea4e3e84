using System.Runtime.CompilerServices;
using Renravel.Common.Utility;

namespace Renravel.Common.Identifiers
{
  /// <summary>
  /// General purpose value identifier working with the string value data-type.
  /// </summary>
  public sealed class StringIdentifier : Identifier
  {
    /// <summary>
    /// Value data.
    /// </summary>
    private readonly string value;

    /// <summary>
    /// Human readable representation of the identifier.
    /// </summary>
    public override string Value
    {
      // Value and ToString both return the raw string given to the constructor.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get => ToString();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringIdentifier"/> class.
    /// </summary>
    /// <param name="stringValue">The string value to trace.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public StringIdentifier(string stringValue)
    {
      Guard.EmptyArgument(stringValue, nameof(stringValue));
      value = stringValue;
    }

    /// <summary>
    /// Creates the string representation of the identifier.
    /// </summary>
    /// <returns>The string value.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      return value;
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="other">Another object to compare to.</param>
    /// <returns>
    /// 	<c>true</c> if <paramref name="other" /> and this instance are the same type and represent the same value; otherwise, <c>false</c>.
    /// </returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(StringIdentifier other)
    {
      // string.Equals is ordinal and case-sensitive, so "Ab" and "ab" are different identifiers.
      // other must not be null here.
      return string.Equals(value, other.value);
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

      // Only another StringIdentifier can be equal, so a StringIdentifier holding "42" never
      // equals a ValueIdentifier<int> of 42.
      return (other is StringIdentifier) && Equals((StringIdentifier) other);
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
      return value.GetHashCode();
    }
  }
}
