/*
 * Binds the shared name-segments AST node to this grammar's SourceCodeContext.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class QualifiedNameSegmentsNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentsNode<SourceCodeContext>
    {
    }
}
