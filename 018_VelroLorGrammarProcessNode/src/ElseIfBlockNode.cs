/*
 * Builds one else if branch from a boolean condition at child 1 and a body at child 3; children 0
 * and 2 are not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ElseIfBlockNode : AstNodeBase<SourceCodeContext>
    {
        public BooleanValueNode BooleanValueNode { get; set; }

        public BlockBodyNode BlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.BooleanValueNode = (BooleanValueNode)this.AddChild("Boolean Value", treeNode.ChildNodes[1]);

            // Both the condition and the body are required, so a parse node with fewer than four
            // children throws here.
            this.BlockBodyNode = (BlockBodyNode)this.AddChild("If Body", treeNode.ChildNodes[3]);

            this.AsString = "Else If Block";
        }
    }
}
