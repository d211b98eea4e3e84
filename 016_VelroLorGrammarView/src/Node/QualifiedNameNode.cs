/*
 * Binds the shared qualified name node to this grammar's SourceCodeContext.
 */
namespace VelroLor.Grammar.View.Node
{
    public abstract class QualifiedNameNode : Common.Node.QualifiedNameNode<SourceCodeContext>
    {
    }
}
