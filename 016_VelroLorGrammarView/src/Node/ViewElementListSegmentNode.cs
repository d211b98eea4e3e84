/*
 * Sets up a list segment from its children: a type, a base name and a variable name as token text,
 * plus a block body whose security flag and dependencies it adopts.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewElementListSegmentNode : ViewSegmentAstNode
    {
        public string BaseName { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
            BaseName = treeNode.ChildNodes[2].FindTokenAndGetText();
            VariableName = treeNode.ChildNodes[3].FindTokenAndGetText();
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Body", treeNode.ChildNodes[4]);
            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            // This is the body's own list, so appending VariableType here also changes the body's
            // Dependencies.
            Dependencies = ViewBlockBodyNode.Dependencies;
            Dependencies.Add(VariableType);

            AsString = "List Segment";
        }
    }
}
