/*
 * Builds an optional else block; an empty parse node leaves BlockBodyNode null.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ElseBlockNode : AstNodeBase<SourceCodeContext>
    {
        public BlockBodyNode BlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Any children at all mean the body is at child 1, so a present else needs at least
            // two children.
            if (treeNode.ChildNodes.Count > 0)
            {
                this.BlockBodyNode = (BlockBodyNode)this.AddChild("Else Body", treeNode.ChildNodes[1]);
            }

            this.AsString = "Else Block";
        }
    }
}
