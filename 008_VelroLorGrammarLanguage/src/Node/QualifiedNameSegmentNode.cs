/*
 * Binds the shared qualified-name segment node to this language's SourceCodeContext and adds no
 * members.
 */
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Language.Grammar;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class QualifiedNameSegmentNode : Common.Node.QualifiedNameSegmentNode<SourceCodeContext>
    {
    }
}
