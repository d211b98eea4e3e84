/*
 * Empty subclass that inherits everything from the base entity declaration body node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class EntityDeclarationBodyNode : VelroLor.Grammar.Entity.Node.EntityDeclarationBodyNode
    {
    }
}
