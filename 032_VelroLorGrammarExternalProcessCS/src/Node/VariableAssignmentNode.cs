/*
 * A C# variable-assignment node that inherits all of its behaviour unchanged.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class VariableAssignmentNode : VelroLor.Grammar.ExternalProcess.Node.VariableAssignmentNode
    {
    }
}
