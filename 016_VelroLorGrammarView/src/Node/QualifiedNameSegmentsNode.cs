/*
 * Binds the shared qualified name segments node to this grammar's SourceCodeContext.
 */
namespace VelroLor.Grammar.View.Node
{
    public abstract class QualifiedNameSegmentsNode : Common.Node.QualifiedNameSegmentsNode<SourceCodeContext>
    {
    }
}
