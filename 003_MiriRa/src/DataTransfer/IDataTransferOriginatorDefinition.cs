/*
 * A model definition with a namespace that also exposes a separate namespace for its properties.
 */
#region

using MiriRa.Common;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.DataTransfer
{
    public interface IDataTransferOriginatorDefinition : Common.IModelDefinition, INamespaceProvider
    {
        NamespaceInfo PropertyNamespace { get; }
    }
}
