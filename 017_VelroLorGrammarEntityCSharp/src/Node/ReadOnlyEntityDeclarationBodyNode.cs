/*
 * Empty subclass that inherits everything from the base read-only entity declaration body node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class ReadOnlyEntityDeclarationBodyNode : Entity.Node.ReadOnlyEntityDeclarationBodyNode
    {
    }
}
