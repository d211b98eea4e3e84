/*
 * Empty subclass that inherits everything from the base read-only entity declaration node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class ReadOnlyEntityDeclarationNode : Entity.Node.ReadOnlyEntityDeclarationNode
    {
    }
}
