namespace MiriRa.TypeDefinition
{
    using System;
    using Common;
    using Renravel.Common.Identifiers;
    using MiriRa.Common;
    using Expression;
    using MiriRa.Project;

    /// <summary>
    /// Definition of the File type.
    /// </summary>
    public class FileTypeDefinition : ComplexTypeDefinition, INullableTypeWrappable
    {
        public FileTypeDefinition()
            : base("File", NamespaceInfo.Global, TypeId)
        {
        }

        /// <summary>
        /// The type id.
        /// </summary>
        private static readonly Identifier TypeId = new GuidIdentifier(Guid.Parse("a34995d1-d881-4b42-a62b-b465b969f46a"));

        /// <summary>
        /// Gets the identifier the type is registered with.
        /// </summary>
        /// <value>The identifier of the type.</value>
        public override Identifier Id => TypeId;

        /// <summary>
        /// Gets the type initializer mode used to determine how to initialize this type.
        /// </summary>
        /// <value>The type initializer mode.</value>
        public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.NotInitializable;

        /// <summary>
        /// Gets the classification of the type definition.
        /// </summary>
        /// <value>The classification of the type definition.</value>
        public override TypeDefinitionClassification Classification => TypeDefinitionClassification.BuiltIn;

        /// <summary>
        /// Gets a value indicating whether this instance supports nullable wrapper.
        /// </summary>
        /// <value>
        /// <c>true</c>, if this instance supports nullable wrapper; otherwise, <c>false</c>.
        /// </value>
        public override bool SupportsNullableWrapper => true;
    }
}
