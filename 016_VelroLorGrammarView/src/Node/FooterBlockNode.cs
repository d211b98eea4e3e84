/*
 * Initializes a page footer block. It fixes the class name and model type to Footer and attaches
 * the view body from the second child. It then copies the body's secure-item flag and its
 * dependency list reference up to the page-class properties.
 */
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class FooterBlockNode : PageClassAstNode
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ClassName = "Footer";
            ClassType = "VelroLor.Core.View.Element.Model.Footer";
            ViewBlockBodyNode = (ViewBlockBodyNode)AddChild("View Block Body", treeNode.ChildNodes[1]);

            ContainsSecureItems = ViewBlockBodyNode.ContainsSecureItems;
            Dependencies = ViewBlockBodyNode.Dependencies;

            AsString = ClassType;
        }
    }
}
