/*
 * Abstract list node that turns every parse child, in source order, into a
 * RestSecurityVariableDeclarationNode and collects them. The list is recreated on each Init, so an
 * empty parse list yields an empty list rather than null, and a child of any other node type fails
 * the cast.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node;

public abstract class RestSecurityVariableDeclarationsNode : AstNodeBase<SourceCodeContext>
{
    public List<RestSecurityVariableDeclarationNode> RestSecurityVariableDeclarations { get; set; }

    public override void Init(AstContext context, ParseTreeNode treeNode)
    {
        base.Init(context, treeNode);

        this.RestSecurityVariableDeclarations = new List<RestSecurityVariableDeclarationNode>();

        foreach (var childNode in treeNode.ChildNodes)
        {
            this.RestSecurityVariableDeclarations.Add((RestSecurityVariableDeclarationNode)AddChild("Rest Security Variable Declaration", childNode));
        }

        this.AsString = "Rest Security Variable Declarations";
    }
}
