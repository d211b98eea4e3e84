/*
 * Declares a read-only nullable item type definition property.
 */
namespace MiriRa.TypeDefinition
{
    public interface INullableItemTypeDefinitionContainer
    {
        INullableTypeWrappable NullableItemTypeDefinition { get; }
    }
}
