/*
 * Abstract inputs node that builds parse child 1 as its variable declarations, while child 0 is
 * not turned into an AST child.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class ServiceProcessInputsNode : AstNodeBase<SourceCodeContext>
{
    public VariableDeclarationsNode VariableDeclarationsNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);
        this.VariableDeclarationsNode = (VariableDeclarationsNode)AddChild("Variable Declarations", treeNode.ChildNodes[1]);
        this.AsString = "Service Process Inputs";
    }
}
