/*
 * Assembles a view process definition by scanning the parse node's children and routing each by
 * grammar term name to the matching AST child: declaration, inputs, outputs, or a REST or gRPC
 * endpoint. Matching is by name rather than position, so the parts may appear in any order. Any
 * part may be absent, which leaves its property null.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ViewProcessDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public ViewProcessDeclarationNode ViewProcessDeclarationNode { get; set; }
        public ProcessInputsNode ProcessInputsNode { get; set; }
        public ProcessOutputsNode ProcessOutputsNode { get; set; }
        public RestServiceEndpointNode RestServiceEndpointNode { get; set; }
        public GrpcServiceEndpointNode GrpcServiceEndpointNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Children whose term name matches no case get no AST node. If a term appears twice,
            // the later node replaces the earlier one in the property.
            foreach (var childNode in treeNode.ChildNodes)
            {
                switch (childNode.Term.Name)
                {
                    case ("view_process_declaration"):
                        ViewProcessDeclarationNode = (ViewProcessDeclarationNode) AddChild("Process Declaration", childNode);
                        break;

                    case ("process_inputs"):
                        ProcessInputsNode = (ProcessInputsNode) AddChild("Process Inputs", childNode);
                        break;

                    case ("process_outputs"):
                        ProcessOutputsNode = (ProcessOutputsNode) AddChild("Process Outputs", childNode);
                        break;

                    case ("grpc_service_endpoint"):
                        GrpcServiceEndpointNode = (GrpcServiceEndpointNode) AddChild("Grpc Service Endpoint", childNode);
                        break;

                    case ("rest_service_endpoint"):
                        RestServiceEndpointNode = (RestServiceEndpointNode) AddChild("Rest Service Endpoint", childNode);
                        break;
                }
            }
            AsString = "View Process Definition";
        }
    }
}
