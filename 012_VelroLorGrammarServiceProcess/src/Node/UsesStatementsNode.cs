/*
 * Abstract list node that builds every parse child, in source order, as a UsesStatementNode. The
 * list is recreated on each Init, so a node with no children gives an empty list, and a child of
 * any other node type fails the cast.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class UsesStatementsNode : AstNodeBase<SourceCodeContext>
{
    public List<UsesStatementNode> UsesStatementNodes { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.UsesStatementNodes = new List<UsesStatementNode>();

        foreach (var childNode in treeNode.ChildNodes)
        {
            this.UsesStatementNodes.Add((UsesStatementNode)AddChild("Uses statement", childNode));
        }

        this.AsString = "Uses Statements";
    }
}
