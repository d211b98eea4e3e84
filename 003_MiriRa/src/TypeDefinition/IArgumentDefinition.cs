/*
 * Declares a named, typed argument with a settable name and data type.
 */
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    public interface IArgumentDefinition : IImmutableObject
    {
        ITypeDefinition DataType { get; set; }
        string Name { get; set; }
    }
}
