/*
 * Wraps a Styles block. It takes the body at child index 1, after the Styles keyword, so the
 * individual style blocks can be reached through StylesBodyNode.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class StylesBlockNode : AstNodeBase<SourceCodeContext>
    {
        public StylesBodyNode StylesBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            StylesBodyNode = (StylesBodyNode)AddChild("Styles Body", treeNode.ChildNodes[1]);
            AsString = "Styles Block";
        }
    }
}
