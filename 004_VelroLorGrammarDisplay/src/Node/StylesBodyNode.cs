/*
 * Collects the Style blocks of a Styles body into StyleBlockNodes in source order. The list is
 * created in the constructor, so a body with no Style blocks gives an empty list, not null.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class StylesBodyNode : AstNodeBase<SourceCodeContext>
    {
        public List<StyleBlockNode> StyleBlockNodes { get; set; }

        protected StylesBodyNode()
        {
            StyleBlockNodes = new List<StyleBlockNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Every child of the body parse node is cast to StyleBlockNode, since the star rule
            // yields only StyleBlock children.
            foreach (var parseTreeNode in treeNode.ChildNodes)
            {
                var stylePropertiesNode = (StyleBlockNode)AddChild("Style Block", parseTreeNode);
                StyleBlockNodes.Add(stylePropertiesNode);
            }

            AsString = "Styles Body";
        }
    }
}
