/*
 * A model definition tagged as ViewElementCompatibility that holds a collection of compatible
 * container elements.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;

namespace MiriRa.View
{
    [ModelTypeAssociation(ModelType.ViewElementCompatibility)]
    public interface IViewElementCompatibility : IModelDefinition, INamespaceProvider
    {
        CompatibleContainerElementCollection ContainerElements { get; }
    }
}
