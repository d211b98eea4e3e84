namespace MiriRa.TypeDefinition
{
    using System;
    using Common;
    using Renravel.Common.Identifiers;
    using Expression;
    using MiriRa.Common;
    using MiriRa.Project;

    /// <summary>
    /// Definition of the Event Detail type.
    /// </summary>
    public class EventDetailTypeDefinition : ComplexTypeDefinition
    {
        public EventDetailTypeDefinition()
            : base("EventDetail", NamespaceInfo.Global, TypeId)
        {
        }

        /// <summary>
        /// The type id.
        /// </summary>
        private static readonly Identifier TypeId = new GuidIdentifier(Guid.Parse("6a5bae96-fba2-44ec-a309-26a38b75ecc9"));

        /// <summary>
        /// Gets the type initializer mode used to determine how to initialize this type.
        /// </summary>
        /// <value>The type initializer mode.</value>
        public override TypeInitializationMode TypeInitializationMode => TypeInitializationMode.Complex;

        /// <summary>
        /// Gets the classification of the type definition.
        /// </summary>
        /// <value>The classification of the type definition.</value>
        public override TypeDefinitionClassification Classification =>
            TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.SupportsUiListConversion;
    }
}
