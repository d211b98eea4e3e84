/*
 * Adds the owning type definition to a basic variable definition.
 */
using MiriRa.Common;

namespace MiriRa.TypeDefinition
{
    public interface ITypeMemberDefinition:IBasicVariableDefinition
    {
        ITypeDefinition MemberOwner { get; }        
    }
}
