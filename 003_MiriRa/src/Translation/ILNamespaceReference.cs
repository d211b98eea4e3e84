namespace MiriRa.Translation
{
    using System;
    using System.Runtime.CompilerServices;

    using Renravel.Common;

    /// <summary>
    /// Provides the definition for IL Namespace  Import  reference
    /// </summary>
    public class ILNamespaceReference
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ILNamespaceReference"/> class.
        /// </summary>
        /// <param name="qualifiedName">The qualified name</param>
        /// <param name="modelType">The Model TYpe</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILNamespaceReference(string modelType, string qualifiedName)
        {
            // Both values are fixed at construction, since hashing and equality depend on them
            // while the instance sits in a HashSet.
            this.QualifiedName = qualifiedName;
            this.ModelType = modelType;
        }

        /// <summary>
        /// Gets the qualified name
        /// </summary>
        /// <value>The qualified name.</value>
        public string QualifiedName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Gets the model type of the model for this reference
        /// </summary>
        /// <value>The model type.</value>
        public string ModelType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Determines whether the specified object is a reference with the same qualified name and model type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact runtime type match is required, so an instance of a subclass never equals a
            // base instance even with the same values.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((ILNamespaceReference)other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                // Null or empty strings hash as 0, so they hash alike while Equals still tells
                // null from empty; the 397 multiplier keeps swapped name and keyword values from
                // colliding, and unchecked lets the product wrap on overflow.
                return ((this.QualifiedName.IsNotEmpty() ? this.QualifiedName.GetHashCode() : 0) * 397) ^ (this.ModelType.IsNotEmpty() ? this.ModelType.GetHashCode() : 0);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Equals(ILNamespaceReference other)
        {
            // Ordinal, case-sensitive comparison of both fields; two nulls are equal.
            return string.Equals(this.QualifiedName, other.QualifiedName) && string.Equals(this.ModelType, other.ModelType);
        }
    }
}
