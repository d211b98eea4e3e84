/*
 * Runs the shared service-call parsing and then marks the call as gRPC by setting the service
 * reference namespace afterwards.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteGrpcServiceProcessCallNode : ExecuteServiceProcessCallNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ServiceReferenceNamespace = "GrpcServiceReference";
        }
    }
}
