/*
 * Binds the shared qualified name segment node to this grammar's SourceCodeContext.
 */
namespace VelroLor.Grammar.View.Node
{
    public abstract class QualifiedNameSegmentNode : Common.Node.QualifiedNameSegmentNode<SourceCodeContext>
    {
    }
}
