/*
 * Empty subclass that inherits everything from the base variable assignment node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class VariableAssignmentNode : VelroLor.Grammar.Entity.Node.VariableAssignmentNode
    {
    }
}
