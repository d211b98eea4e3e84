using Renravel.Common.Identifiers;
namespace MiriRa.TypeDefinition
{
    using Common;
    using Expression;
    using MiriRa.Common;
    using MiriRa.Project;

    /// <summary>
    /// Definition of the missing type.
    /// </summary>
    public class MissingTypeDefinition : ComplexTypeDefinition
    {
        public MissingTypeDefinition(string name, Identifier identifier)
            : base(name, NamespaceInfo.Global, identifier)
        {
        }

        /// <summary>
        /// The is declarable
        /// </summary>
        private bool isDeclarable;

        /// <summary>
        /// Gets the classification of the type definition.
        /// </summary>
        /// <value>The classification of the type definition.</value>
        public override TypeDefinitionClassification Classification =>
            TypeDefinitionClassification.NotTracked | TypeDefinitionClassification.Missing;

        /// <summary>
        /// Gets or sets a value indicating whether the type definition shall be declarable.
        /// </summary>
        /// <value>
        /// <c>True</c>, if this instance is declarable, <c>false</c> otherwise.
        /// </value>
        public override bool IsDeclarable
        {
            // Unlike the other built-in definitions, declarability here is settable per instance
            // and defaults to false.
            get => this.isDeclarable;
            set
            {
                // Setting the current value again raises no change notification.
                if (this.isDeclarable == value) return;
                this.isDeclarable = value;
                // Notification follows the assignment so handlers read the new value.
                this.OnPropertyChanged(nameof(this.IsDeclarable));
            }
        }
    }
}
