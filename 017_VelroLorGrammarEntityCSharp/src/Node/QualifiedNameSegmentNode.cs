/*
 * Empty subclass that inherits everything from the base qualified name segment node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class QualifiedNameSegmentNode : VelroLor.Grammar.Entity.Node.QualifiedNameSegmentNode
    {
    }
}
