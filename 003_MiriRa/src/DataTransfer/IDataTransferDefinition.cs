#region

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Entity;

#endregion

namespace MiriRa.DataTransfer
{
    /// <summary>
    /// The attribute ties this interface to the DataTransfer model type.
    /// </summary>
    [ModelTypeAssociation(ModelType.DataTransfer)]
    public interface IDataTransferDefinition : IPropertiesProviderModelDefinition, IInheritanceModel
    {
        /// <summary>
        /// The base data transfer in the inheritance chain; null means it has no base.
        /// </summary>
        IDataTransferDefinition BasedOn { get; set; }

        /// <summary>
        /// The top of the BasedOn chain.
        /// </summary>
        IDataTransferDefinition InheritanceRoot { get; }

        /// <summary>
        /// The entity definition wrapped by this data transfer.
        /// </summary>
        IEntityDefinition InnerEntityDefinition { get; }

        /// <summary>
        /// The model from which this data transfer is derived.
        /// </summary>
        IDataTransferOriginatorDefinition Originator { get; set; }

        ModelType OriginatorModelType { get; set; }

        /// <summary>
        /// Gets or sets the ContractName.
        /// </summary>
        string ContractName { get; set; }

        /// <summary>
        /// Gets or sets the ContractType.
        /// </summary>
        string ContractType { get; set; }

        /// <summary>
        /// Gets or sets the service target namespace.
        /// </summary>
        string ServiceTargetNamespace { get; set; }

        /// <summary>
        /// Rebuilds derived state after the base or originator changes.
        /// </summary>
        void Refresh();

        void RefreshProperties();

        void RefreshProperty(Identifier propertyId);
    }
}
