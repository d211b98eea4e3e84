namespace Renravel.Common.Identifiers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;

    using Renravel.Common.Utility;

    /// <summary>
    /// Represents an <see cref="Identifier"/> consisting of any number of other Identifiers. These subidentifiers
    /// can be used to decompose the identifier, or provide otherwise additional information about the identification
    /// of an object, such as whether its compatible with other identifiers or what the identifier is keyed by.
    /// </summary>
    /// <remarks>
    /// <para>The <see cref="CompoundIdentifier"/> supports decomposing a given identifier to retrieve its elements.</para>
    /// <para>
    /// It also provides a format for keyed identifiers, created with <see cref="CreateKeyed"/>, where the first part
    /// is a <see cref="StringIdentifier"/> key and the second part is the identifier keyed by it. The string form of a
    /// <see cref="CompoundIdentifier"/> is "$[" followed by its parts separated by commas and "]", which
    /// <see cref="TryParse"/> reads back.
    /// </para>
    /// </remarks>
    public sealed class CompoundIdentifier : Identifier
    {
        /// <summary>
        /// The caller's array is stored without copying, so later changes to that array change this
        /// identifier's parts while its string form stays fixed.
        /// </summary>
        private readonly Identifier[] identifierParts;

        /// <summary>
        /// Stays false only for an instance not built by the constructor; each member checks it and
        /// throws instead of using empty fields.
        /// </summary>
        private readonly bool initialized;
        private readonly string stringified;

        /// <summary>
        /// Gets the string representation of this <see cref="Identifier"/>.
        /// </summary>
        public override string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Gets the identifiers that make up this <see cref="CompoundIdentifier"/>. Do not use this to
        /// provide information to other entities about this identifier since it may provide additional
        /// information not relevant to other entities.
        /// </summary>
        public ReadOnlyCollection<Identifier> Identifiers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return new ReadOnlyCollection<Identifier>(this.identifierParts);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompoundIdentifier"/> class.
        /// </summary>
        /// <param name="identifiers">The identifiers that make up this one.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]public CompoundIdentifier(params Identifier[] identifiers)
        {
            Guard.NullArgument(identifiers, "identifiers");
            // The check is written as identifiers.Length == 0; its effect depends on how
            // Guard.State reads its condition.
            Guard.State(identifiers.Length == 0, "identifiers must be specified");
            this.initialized = true;

            this.identifierParts = identifiers;
            // The string form is fixed at construction. Example: parts "a" and "b" give "$[a,b]".
            this.stringified = "$[" + string.Join<Identifier>(",", identifiers) + "]";
        }

        /// <summary>
        /// Creates a standard keyed <see cref="CompoundIdentifier"/> using the two parts.
        /// </summary>
        /// <param name="key">The key for the given identifier.</param>
        /// <param name="identifier">The identifier that is keyed by the given key.</param>
        /// <returns>The <see cref="CompoundIdentifier"/> representing the keyed identifier.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public static CompoundIdentifier CreateKeyed(string key, Identifier identifier)
        {
            return new CompoundIdentifier(new StringIdentifier(key), identifier);
        }

        /// <summary>
        ///  Attempts to parse the input to see if a valid CompoundIdentifier is parseable.
        /// </summary>
        /// <param name="input">String that should be parsed.</param>
        /// <param name="identifier">The parsed identifier when successful; otherwise null.</param>
        /// <returns>True if able to successfully parse the input string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public static bool TryParse(string input, out CompoundIdentifier identifier)
        {
            identifier = null;
            // The outer form must start with "$[" and end with "]"; anything else, such as "a,b",
            // returns false with identifier set to null.
            if (Regex.IsMatch(input, @"^\$\[.*\]$"))
            {
                // The brackets are stripped, then parts are matched as either plain tokens without
                // commas, brackets, '$' or spaces, or one nested "$[...]" group. Because nested
                // groups stop at the first "]", a group nested two levels deep does not read back
                // as one part.
                var matchCollection = Regex.Matches(Regex.Replace(input, @"^\$\[(.*)\]$", "$1"), @"[^,\[\$\s]+|\$\[[^\]]+\]");

                if (matchCollection.Count > 0)
                {
                    List<Identifier> members = new List<Identifier>();
                    foreach (Match match in matchCollection)
                    {
                        // Each part goes through Parse, so parts come back as whatever identifier
                        // type Parse produces for that text, which may not match the original part
                        // types.
                        members.Add(Parse(match.Value));
                    }

                    if (members.Count > 0)
                    {
                        identifier = new CompoundIdentifier(members.ToArray());
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Recursively gets all identifiers contained in this <see cref="CompoundIdentifier"/>.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{Identifier}"/> containing all identifiers, recursively, part of this <see cref="CompoundIdentifier"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public IEnumerable<Identifier> AllIdentifiers()
        {
            List<Identifier> identifierRets = new List<Identifier>();
            foreach (Identifier identifierPart in this.Identifiers)
            {
                var compoundIdentifierPart = identifierPart as CompoundIdentifier;
                if (compoundIdentifierPart != null)
                {
                    // Nested compounds are flattened depth first, so the result holds only
                    // non-compound identifiers, in left-to-right order.
                    identifierRets.AddRange(compoundIdentifierPart.AllIdentifiers());
                }
                else
                {
                    identifierRets.Add(identifierPart);
                }
            }

            return identifierRets;
        }

        /// <summary>
        /// Checks to see if this <see cref="CompoundIdentifier"/> contains the provides singular <see cref="Identifier"/>. This does not check against <see cref="Equals(CompoundIdentifier)"/>
        /// on whether all values are the same or if the overall <see cref="Value"/> is the same.
        /// </summary>
        /// <param name="identifier">The <see cref="Identifier"/> to check for existence in <see cref="Identifiers"/>.</param>
        /// <returns>True if any of the parts of this <see cref="CompoundIdentifier"/> has the specified <see cref="Identifier"/>, false otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool ContainsIdentifier(Identifier identifier)
        {
            // Compares with ==, and only the top-level parts are searched; a part inside a nested
            // compound is not found.
            return this.identifierParts.Any(identifierPart => identifierPart == identifier);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public override string ToString()
        {
            if (!this.initialized)
            {
                throw new System.InvalidOperationException(this.GetType().Name + " not initialized.");
            }

            return this.stringified;
        }

        /// <summary>
        /// Determines if another <see cref="CompoundIdentifier" /> is equal to this one.
        /// </summary>
        /// <param name="other"> The other. </param>
        /// <returns>
        /// True if equal.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool Equals(CompoundIdentifier other)
        {
            if (!this.initialized)
            {
                throw new System.InvalidOperationException(this.GetType().Name + " not initialized.");
            }

            // A null other throws here; only Equals(object) screens out null.
            if (this.identifierParts.Length != other.identifierParts.Length)
            {
                return false;
            }

            for (int i = 0; i < this.identifierParts.Length; i++)
            {
                Identifier first = this.Identifiers[i];
                Identifier second = other.Identifiers[i];

                // Parts are compared in order, so the same parts in a different order are not
                // equal.
                if (!Equals(first, second))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if another <see cref="object" /> is equal to this one.
        /// </summary>
        /// <param name="other"> The other. </param>
        /// <returns>
        /// True if equal.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            return other is CompoundIdentifier && this.Equals((CompoundIdentifier)other);
        }

        /// <summary>
        /// Gets the hash code of this <see cref="CompoundIdentifier" />.
        /// </summary>
        /// <returns>
        /// The hash code of this <see cref="CompoundIdentifier" />
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public override int GetHashCode()
        {
            if (!this.initialized)
            {
                throw new System.InvalidOperationException(this.GetType().Name + " not initialized.");
            }

            int hashCode = 17;

            for (int i = 0; i < this.identifierParts.Length; i++)
            {
                Identifier identifier = this.identifierParts[i];
                // The product is multiplied into hashCode, so a part whose hash is -23 makes the
                // result zero from then on. Example: one part with hash 1 gives 17 * 24 = 408.
                hashCode *= 23 + identifier.GetHashCode();
            }

            return hashCode;
        }
    }
}
