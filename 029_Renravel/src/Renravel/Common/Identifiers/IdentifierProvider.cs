namespace Renravel.Common.Identifiers
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base implementation of an <see cref="IIdentifierProvider"/>.
    /// </summary>
    public abstract class IdentifierProvider : IIdentifierProvider, System.IEquatable<IIdentifierProvider>, IChangeableIdentifierProvider
    {
        /// <summary>
        /// The compatible Id which has been replaced, but is still maintained in case places depend on
        /// this previous Id.
        /// </summary>
        private Identifier compatibleId;

        /// <summary>
        /// The internal Id this indentifier provider represents.
        /// </summary>
        private Identifier id;

        /// <summary>
        /// Gets the unique identifier of the item.
        /// </summary>
        public virtual Identifier Id
        {
            // The getter is virtual, so a derived type can override what Id returns while SetId
            // still writes the private field.
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.id;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]private set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets the compatible identifier, which is the identifier that last existed before the <see cref="Id"/> was changed.
        /// Is <see langword="null"/> if the <see cref="Id"/> has not been changed.
        /// </summary>
        public Identifier CompatibleId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                return this.compatibleId;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentifierProvider" /> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]protected IdentifierProvider()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IdentifierProvider" /> class.
        /// </summary>
        /// <param name="identifier">The unique identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]protected IdentifierProvider(Identifier identifier)
        {
            // A null identifier is accepted; the parameterless constructor passes null, and
            // GetHashCode and Equals handle a null Id.
            this.Id = identifier;
        }

        /// <summary>
        /// Sets the identifier.
        /// </summary>
        /// <param name="newId">The identifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]public void SetId(Identifier newId)
        {
            SetId(newId, false);
        }

        /// <summary>
        /// Change the <see cref="Id"/> providing the existing one as the <see cref="CompatibleId"/> if needed.
        /// </summary>
        /// <param name="newId">The new <see cref="Identifier"/> this provider should represent.</param>
        /// <param name="isCompatible">If true, the old <see cref="Id"/> is still used as a <see cref="CompatibleId"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]public void SetId(Identifier newId, bool isCompatible)
        {
            if (isCompatible)
            {
                // Only the previous Id is kept; a second compatible change replaces the stored
                // CompatibleId, so just one earlier Id is ever remembered. A non-compatible change
                // leaves any earlier CompatibleId in place.
                this.compatibleId = this.Id;
            }

            // Changing Id changes GetHashCode, so a provider must not be changed while it is a key
            // in a hash set or dictionary.
            this.Id = newId;
        }

        /// <summary>
        /// Determines if the provided <paramref name="other"/> provides equal, false otherwise.
        /// </summary>
        /// <param name="other">The provider to evaluate for overall equality.</param>
        /// <returns>True if equal, false otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public virtual bool Equals(IIdentifierProvider other)
        {
            // if both have the same id
            if (object.Equals(this.Id, other.Id))
            {
                // object.Equals treats two null Ids as equal, so two providers without Ids compare
                // equal. A null other throws here, because other.Id is read directly.
                return true;
            }

            // or other has a compatible id equal to this one.
            if (this.EvaluateAndHandleEquality(other))
            {
                // Example: after SetId(b, true) this provider has Id b and CompatibleId a, so it
                // equals a provider whose Id is still a.
                return true;
            }

            // or this object has a compatible id equal to the other
            var otherProvider = other as IdentifierProvider;
            // The reverse check needs the other object's CompatibleId, which only
            // IdentifierProvider exposes; other implementations are compared by Id and this
            // object's CompatibleId alone.
            return otherProvider != null && otherProvider.EvaluateAndHandleEquality(this);
        }

        /// <summary>
        /// Determine if <paramref name="other"/> is equal to this object in any way; false otherwise.
        /// </summary>
        /// <param name="other">The object to evaluate.</param>
        /// <returns>True if equal in any way; false otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            var iidentProvider = other as IIdentifierProvider;
            return iidentProvider != null && this.Equals(iidentProvider);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]public override int GetHashCode()
        {
            // The hash uses only Id, yet Equals may also match through CompatibleId, so providers
            // that are equal only by compatibility can have different hash codes.
            return this.Id == null ? 0 : this.Id.GetHashCode();
        }

        /// <summary>
        /// Determines if this provider should consider the provided <paramref name="o"/> as equal considering its
        /// compatible identifier.
        /// </summary>
        /// <param name="o">The overall identifier provider object to test for compatible equality.</param>
        /// <returns>True if this provider should be considerd equivalent to the provided <paramref name="o"/> by means of their 
        /// compatible identifier.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EvaluateAndHandleEquality(IIdentifierProvider o)
        {
            // This checks this.CompatibleId against o.Id and never compares two CompatibleIds with
            // each other.
            return this.CompatibleId != null && this.CompatibleId.Equals(o.Id);
        }
    }
}
