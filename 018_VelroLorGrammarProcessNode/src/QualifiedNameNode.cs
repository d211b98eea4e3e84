/*
 * Closes the shared generic qualified name node over SourceCodeContext for this grammar and adds
 * no members.
 */
using VelroLor.Grammar.Common;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class QualifiedNameNode : VelroLor.Grammar.Common.Node.QualifiedNameNode<SourceCodeContext>
    {
    }
}
