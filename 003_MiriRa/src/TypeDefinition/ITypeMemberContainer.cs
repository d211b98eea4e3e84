/*
 * Declares three read-only sequences: basic members, method definitions and variable definitions.
 */
using System.Collections.Generic;

namespace MiriRa.TypeDefinition
{
    public interface ITypeMemberContainer
    {
        IEnumerable<IBasicVariableDefinition> Members { get; }        
        IEnumerable<IMethodDefinition> Methods { get; }
        IEnumerable<IVariableDefinition> Variables { get; }
    }
}
