/*
 * Empty subclass that inherits everything from the base process map node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class ProcessMapNode : VelroLor.Grammar.Entity.Node.ProcessMapNode
    {
    }
}
