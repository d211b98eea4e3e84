/*
 * Binds the shared qualified name segments node to this grammar's SourceCodeContext and adds no
 * members of its own.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class QualifiedNameSegmentsNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentsNode<SourceCodeContext>
{
}
