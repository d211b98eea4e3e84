/*
 * Binds the shared name-segment AST node to this grammar's SourceCodeContext.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class QualifiedNameSegmentNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentNode<SourceCodeContext>
    {
    }
}
