/*
 * Binds the shared qualified-name segments node to this grammar's source code context.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Entity.Node
{
    public abstract class QualifiedNameSegmentsNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentsNode<SourceCodeContext>
    {
    }
}
