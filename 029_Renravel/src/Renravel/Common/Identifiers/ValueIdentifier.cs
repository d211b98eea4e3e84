using System;
using System.Runtime.CompilerServices;
using Renravel.Common.Utility;

namespace Renravel.Common.Identifiers
{
  /// <summary>
  /// General purpose value identifier working on value data-types.
  /// </summary>
  /// <typeparam name="TValue">Data type.</typeparam>
  public sealed class ValueIdentifier<TValue> : Identifier
    where TValue : struct
  {
    /// <summary>
    /// Set only by the constructor; ToString, Equals and GetHashCode throw while it is false.
    /// </summary>
    private readonly bool initialized;
    private readonly TValue value;

    /// <summary>
    /// Human readable representation of the identifier.
    /// </summary>
    public override string Value
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get { return ToString(); }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ValueIdentifier{TValue}"/> class.
    /// </summary>
    /// <param name="value">The value to trace as identifier.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ValueIdentifier(TValue value)
    {
      initialized = true;
      this.value = value;
    }

    /// <summary>
    /// Creates the string representation of the identifier.
    /// </summary>
    /// <returns>The string value.</returns>
    /// <exception cref="System.InvalidOperationException">When the identifier was not
    /// not initialized correctly (the internal value field not assigned).</exception>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      if (!initialized)
        throw new InvalidOperationException(GetType().Name + " not initialized.");

      // Formatting uses the current culture, so a double or DateTime value may not parse back to
      // the same value under another culture; 1.5 can format as "1,5".
      return Convert.ToString(value);
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="other">Another object to compare to.</param>
    /// <returns>
    /// <c>true</c> if <paramref name="other" /> and this instance are the same type and represent the same value; otherwise, <c>false</c>.
    /// </returns>
    /// <exception cref="System.InvalidOperationException">When the identifier was not
    /// not initialized correctly (the internal value field not assigned).</exception>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Equals(ValueIdentifier<TValue> other)
    {
      if (!initialized)
        throw new InvalidOperationException(GetType().Name + " not initialized.");

      // Only this instance's initialized flag is checked; a null other throws.
      return value.Equals(other.value);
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

      // Closed generic types must match, so ValueIdentifier<int> of 1 never equals
      // ValueIdentifier<double> of 1.0.
      return (other is ValueIdentifier<TValue>) && Equals((ValueIdentifier<TValue>) other);
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    /// <exception cref="System.InvalidOperationException">When the identifier was not
    /// not initialized correctly (the internal value field not assigned).</exception>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override int GetHashCode()
    {
      if (!initialized)
        throw new InvalidOperationException(GetType().Name + " not initialized.");

      // Delegates to the value's own hash, matching the value equality used in Equals.
      return value.GetHashCode();
    }
  }
}
