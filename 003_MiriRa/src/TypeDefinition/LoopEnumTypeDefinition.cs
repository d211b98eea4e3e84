namespace MiriRa.TypeDefinition
{
    using Common;
    using Renravel.Common.Identifiers;
    using MiriRa.Common;
    using Expression;
    using MiriRa.Project;

    /// <summary>
    /// Definition of the Loop enum.
    /// </summary>
    public class LoopEnumTypeDefinition : EnumTypeDefinition
    {
        public LoopEnumTypeDefinition()
            : base("LoopEnum", "Loop", NamespaceInfo.Global, TypeId)
        {
        }

        /// <summary>
        /// The type id.
        /// </summary>
        private static readonly Identifier TypeId = new StringIdentifier("$LoopEnum$");

        /// <summary>
        /// Gets the classification of the type definition.
        /// </summary>
        /// <value>The classification of the type definition.</value>
        public override TypeDefinitionClassification Classification =>
            base.Classification | TypeDefinitionClassification.ExcludedFromIntelliSense;

        /// <summary>
        /// Gets a value indicating whether the type definition shall be declarable.
        /// </summary>
        /// <value>
        /// <c>True</c>, if this instance is declarable, <c>false</c> otherwise.
        /// </value>
        public override bool IsDeclarable => false;
    }
}
