/*
 * Declares a variable's type, member name, kind and optionality, with nested Members of the same
 * interface, so definitions can nest.
 */
using System.Collections.Generic;
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    public interface IBasicVariableDefinition:IImmutableObject
    {
        ITypeDefinition DataType { get; set; }
        bool IsOptional { get; }
        string MemberName { get; set; }
        MemberType MemberType { get; }
        IEnumerable<IBasicVariableDefinition> Members { get; }
    }
}
