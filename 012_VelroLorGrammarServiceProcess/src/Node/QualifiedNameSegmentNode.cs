/*
 * Binds the shared qualified name segment node to this grammar's SourceCodeContext and adds no
 * members of its own.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class QualifiedNameSegmentNode : VelroLor.Grammar.Common.Node.QualifiedNameSegmentNode<SourceCodeContext>
{
}
