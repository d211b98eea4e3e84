/*
 * Abstract base for REST definitions that reads parse children 0, 1 and 2 as the declaration, the
 * REST-specific inputs and the outputs. Unlike the SOAP and gRPC bases, its inputs child is a
 * RestServiceProcessInputsNode holding five input groups instead of a single
 * ServiceProcessInputsNode. Subclasses may read further children after calling this Init.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestServiceProcessDefinitionNodeBase : AstNodeBase<SourceCodeContext>
{
    public RestServiceProcessDeclarationNode RestServiceProcessDeclarationNode { get; set; }
    public RestServiceProcessInputsNode RestServiceProcessInputsNode { get; set; }
    public ServiceProcessOutputsNode ServiceProcessOutputsNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.RestServiceProcessDeclarationNode = (RestServiceProcessDeclarationNode)AddChild("Rest Service Process Declaration", treeNode.ChildNodes[0]);
        this.RestServiceProcessInputsNode = (RestServiceProcessInputsNode)AddChild("Rest Service Process Inputs Node", treeNode.ChildNodes[1]);
        this.ServiceProcessOutputsNode = (ServiceProcessOutputsNode)AddChild("Service Process Outputs", treeNode.ChildNodes[2]);

        this.AsString = "Service Process Definition";
    }
}
