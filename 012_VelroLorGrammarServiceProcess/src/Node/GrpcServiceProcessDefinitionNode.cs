/*
 * Abstract gRPC service process definition whose three children are parsed by
 * GrpcServiceProcessDefinitionNodeBase.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class GrpcServiceProcessDefinitionNode : GrpcServiceProcessDefinitionNodeBase
{
}
