/*
 * Model definition for an external reference: the resource it points at plus its collection of
 * dependencies. It also originates data transfer definitions and supplies a non-standard reference
 * name.
 */
#region

using Renravel.Common;
using Renravel.Common.Attribute;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.ExternalService
{
    /// <summary>
    /// The attribute associates this interface with the ExternalReference model type.
    /// </summary>
    [ModelTypeAssociation(ModelType.ExternalReference)]
    public interface IExternalReferenceDefinition : IDataTransferOriginatorDefinition, INonStandardReferenceNameProvider
    {
        ExternalReferenceDependencyCollection Dependencies { get; }

        IExternalReferenceResource Reference { get; set; }
    }
}
