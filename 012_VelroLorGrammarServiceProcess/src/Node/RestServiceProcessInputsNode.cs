/*
 * Abstract node for REST inputs that expects five parse children in a fixed order: content, form,
 * path, query and header, each built as a ServiceProcessInputsNode. Besides keeping each group in
 * its own property, it flattens all of their variable declarations into VariableDeclarationNodes,
 * so every input can be walked in one list.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestServiceProcessInputsNode : AstNodeBase<SourceCodeContext>
{
    public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }
    public ServiceProcessInputsNode ServiceProcessContentInputsNode { get; set; }
    public ServiceProcessInputsNode ServiceProcessFormInputsNode { get; set; }
    public ServiceProcessInputsNode ServiceProcessPathInputsNode { get; set; }
    public ServiceProcessInputsNode ServiceProcessQueryInputsNode { get; set; }
    public ServiceProcessInputsNode ServiceProcessHeaderInputsNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);
        // Each position maps to exactly one group, so reordering the grammar's children would
        // change which property holds which inputs without any error.
        this.ServiceProcessContentInputsNode = (ServiceProcessInputsNode)AddChild("Service Process Content Inputs", treeNode.ChildNodes[0]);
        this.ServiceProcessFormInputsNode = (ServiceProcessInputsNode)AddChild("Service Process Path Inputs", treeNode.ChildNodes[1]);
        this.ServiceProcessPathInputsNode = (ServiceProcessInputsNode)AddChild("Service Process Path Inputs", treeNode.ChildNodes[2]);
        this.ServiceProcessQueryInputsNode = (ServiceProcessInputsNode)AddChild("Service Process Query Inputs", treeNode.ChildNodes[3]);
        this.ServiceProcessHeaderInputsNode = (ServiceProcessInputsNode)AddChild("Service Process Header Inputs", treeNode.ChildNodes[4]);
        
        // The list is flattened in the order content, form, path, query, header, and duplicates
        // are kept: 2 content declarations and 1 path declaration give 3 entries, with the content
        // ones first. Each group's VariableDeclarationsNode must already be set, or the
        // dereference throws NullReferenceException.
        VariableDeclarationNodes = new List<VariableDeclarationNode>();
        VariableDeclarationNodes.AddRange(ServiceProcessContentInputsNode.VariableDeclarationsNode.VariableDeclarationNodes);
        VariableDeclarationNodes.AddRange(ServiceProcessFormInputsNode.VariableDeclarationsNode.VariableDeclarationNodes);
        VariableDeclarationNodes.AddRange(ServiceProcessPathInputsNode.VariableDeclarationsNode.VariableDeclarationNodes);
        VariableDeclarationNodes.AddRange(ServiceProcessQueryInputsNode.VariableDeclarationsNode.VariableDeclarationNodes);
        VariableDeclarationNodes.AddRange(ServiceProcessHeaderInputsNode.VariableDeclarationsNode.VariableDeclarationNodes);
        
        this.AsString = "Service Process Definition";
    }
}
