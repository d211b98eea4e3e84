/*
 * Finds a basic variable definition from member text for IVariableDefinitionCollection.Searcher.
 */
using MiriRa.TypeDefinition;

namespace MiriRa.VariableDefinition
{
    public interface IVariableDefinitionCollectionSearcher
    {
        IBasicVariableDefinition FindMember(string memberText);
    }
}
