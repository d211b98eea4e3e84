/*
 * Binds the common qualified-name segment node to this grammar's SourceCodeContext and adds no
 * members.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class QualifiedNameSegmentNode : QualifiedNameSegmentNode<SourceCodeContext>
    {
    }
}
