/*
 * Initializes a page region block. It fixes the class name and model type to Region and attaches
 * the view body from the second child. It then copies the body's secure-item flag and its
 * dependency list reference up to the page-class properties.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class RegionBlockNode : PageClassAstNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ClassName = "Region";
            ClassType = "VelroLor.Core.View.Element.Model.Region";
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Body Block", treeNode.ChildNodes[1]);

            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            Dependencies = ViewBlockBodyNode.Dependencies;

            AsString = ClassType;
        }
    }
}
