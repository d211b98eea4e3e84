using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common.Utility;

namespace Renravel.Common.Identifiers
{
  /// <summary>
  /// Specialized type which apporixmates the uniqueness of an iddentifier in a (i.e. collection).
  /// Efficiently matches identifiers, because prepares for double quick string matching character by character.
  /// </summary>
  public abstract class Identifier
  {
    /// <summary>
    /// Human readable representation of the identifier.
    /// </summary>
    public abstract string Value { get; }

    /// <summary>
    /// Equality comparison operator.
    /// </summary>
    /// <param name="left">Left hand side.</param>
    /// <param name="right">Right hand side.</param>
    /// <returns>Whether identifiers are value-wise equal.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator ==(Identifier left, Identifier right)
    {
      // The static object.Equals returns true when both are null or the same reference and false
      // when only one is null; otherwise it calls the overridden Equals of left.
      return Equals(left, right);
    }

    /// <summary>
    /// Inequality comparison operator.
    /// </summary>
    /// <param name="left">Left hand side.</param>
    /// <param name="right">Right hand side.</param>
    /// <returns>Whether identifiers are value-wise inequal.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator !=(Identifier left, Identifier right)
    {
      return !Equals(left, right);
    }

    /// <summary>
    /// Creates polymorphic identifier the appropriate way according to the format.
    /// </summary>
    /// <typeparam name="TIdentifier">Raw identifier type.</typeparam>
    /// <param name="identifierData">Raw identifier data.</param>
    /// <returns>Identifier object.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Identifier Create<TIdentifier>(TIdentifier identifierData)
    {
      // Convert.ToString turns a null value into an empty string and formats numbers and dates
      // with the current culture.
      return Parse(Convert.ToString(identifierData));
    }

    /// <summary>
    /// Parses well-known identifiers into appropriate instances.
    /// </summary>
    /// <param name="identifier">Identifier to parse.</param>
    /// <returns>Appropriate identifier.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Identifier Parse(string identifier)
    {
      Guard.EmptyArgument(identifier, nameof(identifier));

      // Guid.Empty never yields a GuidIdentifier; it falls through to the checks below.
      if (Guid.TryParse(identifier, out var guid) && guid != Guid.Empty)
        return new GuidIdentifier(guid);

      // Matches the "[null-id]" text of NullIdentifier and returns the shared instance, so that
      // text round-trips.
      if (identifier == Renravel.Common.Identifiers.NullIdentifier.Empty.ToString())
        return Renravel.Common.Identifiers.NullIdentifier.Empty;

      // Checked before the numeric forms, so a string it accepts never becomes a number
      // identifier.
      if (CompoundIdentifier.TryParse(identifier, out var compoundIdentifier))
        return compoundIdentifier;

      // Order matters: "42" becomes an int identifier, while "1.5" or an int overflow such as
      // "3000000000" falls to double. Double and DateTime parsing use the current culture.
      if (int.TryParse(identifier, out var integer))
        return new ValueIdentifier<int>(integer);

      if (double.TryParse(identifier, out var number))
        return new ValueIdentifier<double>(number);

      if (DateTime.TryParse(identifier, out var dateTime))
        return new ValueIdentifier<DateTime>(dateTime);

      return new StringIdentifier(identifier);
    }

    /// <summary>
    /// Parses well-known, strict identifier strings.
    /// </summary>
    /// <param name="input">Input string.</param>
    /// <param name="identifier">Resulted identifier.</param>
    /// <returns>Whether the input string is a valid and strict identifier format.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool TryParse(string input, out Identifier identifier)
    {
      Guard.EmptyArgument(input, nameof(identifier));

      identifier = Parse(input);

      // A StringIdentifier is the catch-all result, so it counts as no strict format and the out
      // value is set to null.
      if (identifier is StringIdentifier)
      {
        identifier = null;
        return false;
      }

      return true;
    }

    /// <summary>
    /// If the specified identifier is compound, extracts primary identifier from it.
    /// </summary>
    /// <param name="identifier">Identifier.</param>
    /// <returns>Extracted identifier.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Identifier ExtractPrimaryIdentifier(Identifier identifier)
    {
      // A non-compound identifier, including null, is returned as is; First throws
      // InvalidOperationException when the compound holds no GuidIdentifier.
      return
          !(identifier is CompoundIdentifier compoundIdenmtifier) ? identifier
          : compoundIdenmtifier.AllIdentifiers().OfType<GuidIdentifier>().First();
    }

    /// <summary>
    /// Prepares to evaluate the identifier against equality to the specified other object (reference, value negotiation).
    /// </summary>
    /// <param name="other">Other object.</param>
    /// <returns>Whether the identifier is equal to the other object (as value)</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool Equals(object other)
    {
      // Every derived type must override Equals and GetHashCode; the == and != operators reach
      // these overrides.
      throw new InvalidOperationException("The Equals method must be override in derived class.");
    }

    /// <summary>
    /// Gets the hashcode of the identifier value.
    /// </summary>
    /// <returns>Hash code.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override int GetHashCode()
    {
      throw new InvalidOperationException("The GetHashCode method must be override in derived class.");
    }

    /// <summary>
    /// Protected constructor to let the build-in types work, none else.
    /// In this way, all types are considered polymorphically.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected Identifier()
    {
    }
  }
}
