/*
 * Exposes a variable definition as a member variable reached from a root variable.
 */
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
    public interface IVariableMemberDefinition : IVariableDefinition
    {
        IVariableDefinition MemberVariable { get; }
        IVariableDefinition RootVariable { get; }
    }
}
