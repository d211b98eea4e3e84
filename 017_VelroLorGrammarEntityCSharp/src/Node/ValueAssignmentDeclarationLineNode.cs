/*
 * Empty subclass that inherits everything from the base value assignment declaration line node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class ValueAssignmentDeclarationLineNode : VelroLor.Grammar.Entity.Node.ValueAssignmentDeclarationLineNode
    {
    }
}
