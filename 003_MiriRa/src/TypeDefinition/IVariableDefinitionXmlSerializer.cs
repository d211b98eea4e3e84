/*
 * Declares converting one variable definition to an XElement and one XElement back to a variable
 * definition.
 */
using System.Xml.Linq;

namespace MiriRa.TypeDefinition
{
    public interface IVariableDefinitionXmlSerializer
    {
        IVariableDefinition DeserializeVariable(XElement variableDefinition);
        XElement SerializeVariable(IVariableDefinition variableDefinition);
    }
}
