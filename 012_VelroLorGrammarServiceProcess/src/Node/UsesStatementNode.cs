/*
 * Abstract node for one uses statement: the token text of parse child 1 gives its type, and child
 * 2 is built as the qualified name it refers to. Child 0 is not kept.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class UsesStatementNode : AstNodeBase<SourceCodeContext>
{
    public string UsesStatementType { get; set; }
    public QualifiedNameNode QualifiedNameNode { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);
        this.UsesStatementType = treeNode.ChildNodes[1].FindTokenAndGetText();
        this.QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);
        this.AsString = "Uses Statement";
    }
}
