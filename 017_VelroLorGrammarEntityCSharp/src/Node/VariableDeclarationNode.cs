/*
 * Empty subclass that inherits everything from the base variable declaration node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class VariableDeclarationNode : VelroLor.Grammar.Entity.Node.VariableDeclarationNode
    {
    }
}
