namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// A type that can be wrapped in a <see cref="NullableTypeDefinition"/>.
    /// </summary>
    public interface INullableTypeWrappable : ITypeDefinition
    {
    }
}
