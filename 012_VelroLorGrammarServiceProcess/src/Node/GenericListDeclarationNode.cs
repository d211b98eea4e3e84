/*
 * Abstract AST node that takes a list declaration's element type from the token text of parse
 * child 1 and uses that same text as its display label.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Interpreter.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class GenericListDeclarationNode : AstNodeBase<SourceCodeContext>
{
    public string ListType { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);
        this.ListType = treeNode.ChildNodes[1].FindTokenAndGetText();

        this.AsString = ListType;
    }
}
