/*
 * Binds the shared qualified-name segment node to this grammar's SourceCodeContext.
 */
namespace VelroLor.Grammar.Entity.Node
{
    public abstract class QualifiedNameSegmentNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentNode<SourceCodeContext>
    {
    }
}
