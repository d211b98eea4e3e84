/*
 * Binds the shared qualified-name node to this language's SourceCodeContext and adds nothing.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class QualifiedNameNode : Common.Node.QualifiedNameNode<SourceCodeContext>
    {
    }
}
