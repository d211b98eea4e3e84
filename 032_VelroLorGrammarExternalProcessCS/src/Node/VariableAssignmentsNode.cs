/*
 * A C# variable-assignments node that inherits all of its behaviour unchanged.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class VariableAssignmentsNode : VelroLor.Grammar.ExternalProcess.Node.VariableAssignmentsNode
    {
    }
}
