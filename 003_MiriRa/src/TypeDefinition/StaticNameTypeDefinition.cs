namespace MiriRa.TypeDefinition
{
    using System;
    using Common;
    using Renravel.Common.Identifiers;
    using Renravel.Common.Utility;

    /// <summary>
    /// An abstract definition of a complex type with a static name.
    /// </summary>
    public abstract class StaticNameTypeDefinition : TypeDefinitionBase
    {
        /// <summary>
        /// The friendly name
        /// </summary>
        private readonly string friendlyName;

        /// <summary>
        /// The name.
        /// </summary>
        private string name;

        /// <summary>
        /// The type namespace
        /// </summary>
        private NamespaceInfo typeNamespace;

        /// <summary>
        /// Gets the friendly name of the type.
        /// </summary>
        /// <value>The friendly name of the type.</value>
        public override string FriendlyName => this.friendlyName;

        /// <summary>
        /// Gets or sets the namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public override NamespaceInfo Namespace
        {
            // Namespace may be null, as nothing in the constructor checks it; QualifiedName then
            // dereferences it.
            get => this.typeNamespace;
            set
            {
                // Reference comparison: an equal but distinct NamespaceInfo instance still counts
                // as a change.
                if (this.typeNamespace == value) return;
                // Checked only after the equality test, so assigning the current value to an
                // immutable type does not trip the guard.
                Guard.State(this.IsImmutable, "Cannot modify an immutable type.");
                this.typeNamespace = value;
                this.OnPropertyChanged(nameof(this.Namespace));
            }
        }

        /// <summary>
        /// Gets the unique qualified name.
        /// </summary>
        /// <value>The unique qualified name.</value>
        public override string QualifiedName => this.Namespace.QualifyName(this.name);

        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public override string Name
        {
            get => this.name;
            set
            {
                // Ordinal comparison: names differing only in case count as a change and raise a
                // notification.
                if (String.Equals(this.name, value, StringComparison.Ordinal)) return;
                // Same order as Namespace: an unchanged assignment never reaches the immutability
                // guard.
                Guard.State(this.IsImmutable, "Cannot modify an immutable type.");
                this.name = value;
                this.OnPropertyChanged(nameof(this.Name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StaticNameTypeDefinition"/> class.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="friendlyName">Name of the friendly.</param>
        /// <param name="typeId">The type identifier.</param>
        /// <param name="typeNamespace">The namespace of the type.</param>
        protected StaticNameTypeDefinition(string typeName, string friendlyName, Identifier typeId, NamespaceInfo typeNamespace) : base(typeId)
        {
            // Both names must be non-empty; the friendly name cannot change afterwards, while Name
            // and Namespace can until the type becomes immutable.
            Guard.EmptyArgument(typeName, nameof(typeName));
            Guard.EmptyArgument(friendlyName, nameof(friendlyName));
            this.name = typeName;
            this.typeNamespace = typeNamespace;
            this.friendlyName = friendlyName;
        }
    }
}
