/*
 * Closes the shared generic qualified name segments node over SourceCodeContext and adds no
 * members of its own.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class QualifiedNameSegmentsNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentsNode<SourceCodeContext>
    {
    }
}
