namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// A built-in value type (number, date, text, ...); each may be made nullable.
    /// </summary>
    public interface ISimpleTypeDefinition : INullableTypeWrappable
    {
    }
}
