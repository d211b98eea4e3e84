/*
 * Initializes a page header block. It fixes the class name and model type to Header and attaches
 * the view body from the second child. It then copies the body's secure-item flag and its
 * dependency list reference up to the page-class properties.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class HeaderBlockNode : PageClassAstNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ClassName = "Header";
            ClassType = "VelroLor.Core.View.Element.Model.Header";
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Body Block", treeNode.ChildNodes[1]);

            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            Dependencies = ViewBlockBodyNode.Dependencies;

            AsString = ClassType;
        }
    }
}
