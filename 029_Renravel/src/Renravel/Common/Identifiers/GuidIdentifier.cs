namespace Renravel.Common.Identifiers
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common.Utility;

    /// <summary>
    /// An <see cref="Identifier" /> implemented with a <see cref="Guid" />.
    /// </summary>
    public sealed class GuidIdentifier : Identifier
    {
        /// <summary>
        /// Gets a new, unique identifier from <see cref="Guid.NewGuid" />.
        /// </summary>
        public static GuidIdentifier NewGuid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return new GuidIdentifier(Guid.NewGuid());
            }
        }

        /// <summary>
        /// Raw <see cref="Guid" /> value this <see cref="Identifier" /> is built on
        /// </summary>
        private readonly Guid guid;

        /// <summary>
        /// Indicates whether this object is usable; true when the default constructor was not called.
        /// </summary>
        private readonly bool initialized;

        /// <summary>
        /// Gets the string representation of this <see cref="Identifier" />.
        /// </summary>
        public override string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GuidIdentifier" /> class.
        /// </summary>
        /// <param name="guid">The guid.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]public GuidIdentifier(Guid guid)
        {
            // Guid.Empty is guarded against here, so NewGuid and parsed values always carry a
            // non-empty Guid.
            Guard.EmptyArgument(guid, "guid");
            this.initialized = true;

            this.guid = guid;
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
                throw new InvalidOperationException(this.GetType().Name + " not initialized.");
            }

            // Convert.ToString uses the Guid's default "D" format, 32 hex digits in hyphenated
            // groups.
            return Convert.ToString(this.guid);
        }

        /// <summary>
        /// Determines if another <see cref="GuidIdentifier" /> is equal to this one.
        /// </summary>
        /// <param name="other"> The other. </param>
        /// <returns>
        /// True if equal.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public bool Equals(GuidIdentifier other)
        {
            if (!this.initialized)
            {
                throw new InvalidOperationException(this.GetType().Name + " not initialized.");
            }

            // A null other throws here; only Equals(object) screens out null.
            return this.guid.Equals(other.guid);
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

            // Only another GuidIdentifier can be equal; a different identifier type with the same
            // text is not.
            return other is GuidIdentifier && this.Equals((GuidIdentifier)other);
        }

        /// <summary>
        /// Gets the hash code of this <see cref="GuidIdentifier" /> based on its <see cref="Guid" />.
        /// </summary>
        /// <returns>
        /// The hash code of this <see cref="GuidIdentifier" /> as determined by its <see cref="Guid" />.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public override int GetHashCode()
        {
            if (!this.initialized)
            {
                throw new InvalidOperationException(this.GetType().Name + " not initialized.");
            }

            return this.guid.GetHashCode();
        }
    }
}
