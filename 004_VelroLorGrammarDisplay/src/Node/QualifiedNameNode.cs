/*
 * Binds the shared qualified-name AST node to this grammar's SourceCodeContext.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class QualifiedNameNode : VelroLor.Grammar.Common.Node.QualifiedNameNode<SourceCodeContext>
    {
    }
}
