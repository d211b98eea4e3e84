/*
 * Abstract base for SOAP definitions that expects the parse children in a fixed order: 0 is the
 * declaration, 1 the inputs and 2 the outputs, and each built AST child is stored under a typed
 * property. A cast throws InvalidCastException if the grammar maps a position to another node
 * type, and a parse node with fewer than three children throws when indexed.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class SoapServiceProcessDefinitionNodeBase : AstNodeBase<SourceCodeContext>
{
    public SoapServiceProcessDeclarationNode SoapServiceProcessDeclarationNode { get; set; }
    public ServiceProcessInputsNode ServiceProcessInputsNode { get; set; }
    public ServiceProcessOutputsNode ServiceProcessOutputsNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.SoapServiceProcessDeclarationNode = (SoapServiceProcessDeclarationNode)AddChild("Soap Service Process Declaration", treeNode.ChildNodes[0]);
        this.ServiceProcessInputsNode = (ServiceProcessInputsNode)AddChild("Service Process Inputs", treeNode.ChildNodes[1]);
        this.ServiceProcessOutputsNode = (ServiceProcessOutputsNode)AddChild("Service Process Outputs", treeNode.ChildNodes[2]);

        this.AsString = "Service Process Definition";
    }
}
