/*
 * Binds the common qualified-name segments node to this grammar's SourceCodeContext and adds no
 * members.
 */
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class QualifiedNameSegmentsNode : QualifiedNameSegmentsNode<SourceCodeContext>
    {
    }
}
