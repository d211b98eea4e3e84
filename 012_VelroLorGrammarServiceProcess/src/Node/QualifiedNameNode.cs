/*
 * Binds the shared qualified name node to this grammar's SourceCodeContext and adds no members of
 * its own.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class QualifiedNameNode : VelroLor.Grammar.Common.Node.QualifiedNameNode<SourceCodeContext>
{
}
