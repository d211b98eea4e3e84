/*
 * A C# variable-declarations node that inherits all of its behaviour unchanged.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class VariableDeclarationsNode : VelroLor.Grammar.ExternalProcess.Node.VariableDeclarationsNode
    {
    }
}
