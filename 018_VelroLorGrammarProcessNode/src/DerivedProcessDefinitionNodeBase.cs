/*
 * Shared parsing for every derived process definition node. It splits the parse node into a
 * declaration at child 0, inputs at 1, outputs at 2, and gRPC and REST service endpoints at 3 and
 * 4. The four subclasses shown add no members, so all of them expect this same five-child layout.
 */
using Irony.Ast;
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DerivedProcessDefinitionNodeBase : AstNodeBase<SourceCodeContext>
    {
        public DerivedProcessDeclarationNode DerivedProcessDeclarationNode { get; set; }

        public ProcessInputsNode ProcessInputsNode { get; set; }

        public ProcessOutputsNode ProcessOutputsNode { get; set; }

        public GrpcServiceEndpointNode GrpcServiceEndpointNode { get; set; }

        public RestServiceEndpointNode RestServiceEndpointNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The declaration child is cast to DerivedProcessDeclarationNode, so child 0 must
            // yield that node type or the cast throws.
            this.DerivedProcessDeclarationNode = (DerivedProcessDeclarationNode)this.AddChild("Process Declaration", treeNode.ChildNodes[0]);

            this.ProcessInputsNode = (ProcessInputsNode)this.AddChild("Process Inputs", treeNode.ChildNodes[1]);

            this.ProcessOutputsNode = (ProcessOutputsNode)this.AddChild("Process Outputs", treeNode.ChildNodes[2]);

            this.GrpcServiceEndpointNode = (GrpcServiceEndpointNode)this.AddChild("Grpc Service Endpoint", treeNode.ChildNodes[3]);

            this.RestServiceEndpointNode = (RestServiceEndpointNode)this.AddChild("Rest Service Endpoint", treeNode.ChildNodes[4]);

            this.AsString = "Derived Process Definition";
        }
    }
}
