/*
 * Builds the AST node for a whole process definition by sorting its parse children, by grammar
 * term, into up to seven optional parts: the declaration, inputs, outputs, redo and reversal
 * definitions, and gRPC and REST service endpoints. Children may appear in any order. Any part
 * that is not present stays null, so consumers must null-check each property before use.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessDefinitionNodeBase : AstNodeBase<SourceCodeContext>
    {
        public ProcessDeclarationNode ProcessDeclarationNode { get; set; }

        public ProcessInputsNode ProcessInputsNode { get; set; }

        public ProcessOutputsNode ProcessOutputsNode { get; set; }

        public RedoProcessDefinitionNode RedoProcessDefinitionNode { get; set; }

        public ReversalProcessDefinitionNode ReversalProcessDefinitionNode { get; set; }

        public GrpcServiceEndpointNode GrpcServiceEndpointNode { get; set; }

        public RestServiceEndpointNode RestServiceEndpointNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Each child is matched on Term.Name. If the same term appears twice, both children
            // are added as AST children, but the later one overwrites the property.
            foreach (var childNode in treeNode.ChildNodes)
            {
                switch (childNode.Term.Name)
                {
                    case "process_declaration":
                        this.ProcessDeclarationNode = (ProcessDeclarationNode)base.AddChild("Process Declaration", childNode);
                        break;
                    case "process_inputs":
                        this.ProcessInputsNode = (ProcessInputsNode)base.AddChild("Process Inputs", childNode);
                        break;
                    case "process_outputs":
                        this.ProcessOutputsNode = (ProcessOutputsNode)base.AddChild("Process Outputs", childNode);
                        break;
                    case "redo_process_definition":
                        this.RedoProcessDefinitionNode = (RedoProcessDefinitionNode)base.AddChild("Redo Process Definition", childNode);
                        break;
                    case "reversal_process_definition":
                        this.ReversalProcessDefinitionNode = (ReversalProcessDefinitionNode)base.AddChild("Reversal Process Definition", childNode);
                        break;
                    case "grpc_service_endpoint":
                        this.GrpcServiceEndpointNode = (GrpcServiceEndpointNode)base.AddChild("Grpc Service Endpoint", childNode);
                        break;
                    case "rest_service_endpoint":
                        this.RestServiceEndpointNode = (RestServiceEndpointNode)base.AddChild("Rest Service Endpoint", childNode);
                        break;
                    // Children with unlisted terms are skipped entirely and are not added as AST
                    // children.
                    default:
                        break;
                }
            }

            // AsString is a fixed label, so it does not show the process name.
            this.AsString = "Process Definition";
        }
    }
}
