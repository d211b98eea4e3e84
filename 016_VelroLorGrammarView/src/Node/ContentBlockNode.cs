/*
 * Initializes a page content block. It fixes the class name and model type to Content and attaches
 * the view body from the second child. It then copies the body's secure-item flag and its
 * dependency list reference up to the page-class properties.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ContentBlockNode : PageClassAstNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ClassName = "Content";
            ClassType = "VelroLor.Core.View.Element.Model.Content";
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Block Body", treeNode.ChildNodes[1]);

            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            Dependencies = ViewBlockBodyNode.Dependencies;

            AsString = ClassType;
        }
    }
}
