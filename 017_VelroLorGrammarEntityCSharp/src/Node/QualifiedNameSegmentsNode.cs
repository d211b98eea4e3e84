/*
 * Empty subclass that inherits everything from the base qualified name segments node.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class QualifiedNameSegmentsNode : VelroLor.Grammar.Entity.Node.QualifiedNameSegmentsNode
    {
    }
}
