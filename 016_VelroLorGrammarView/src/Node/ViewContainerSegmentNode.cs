/*
 * Sets up a container segment from its children: a type and a name as token text, an identifier
 * node, and a nested block body. It then adopts the body's security flag and dependencies.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewContainerSegmentNode : ViewSegmentAstNode
    {
        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
            VariableName = treeNode.ChildNodes[2].FindTokenAndGetText();
            ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[3]);
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Block Body", treeNode.ChildNodes[4]);
            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            // The list is shared rather than copied, so adding VariableType also appends it to the
            // body's own Dependencies.
            Dependencies = ViewBlockBodyNode.Dependencies;
            Dependencies.Add(VariableType);
            AsString = "View Container Segment";
        }
    }
}
