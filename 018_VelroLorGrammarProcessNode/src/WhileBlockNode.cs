/*
 * Builds a while loop from a two-part parse node, taking the loop condition from child 0 and the
 * loop body from child 1.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class WhileBlockNode : AstNodeBase<SourceCodeContext>
    {
        public BooleanValueNode BooleanValueNode { get; set; }
        public BlockBodyNode BlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            BooleanValueNode = (BooleanValueNode)AddChild("While Expression", treeNode.ChildNodes[0]);
            BlockBodyNode = (BlockBodyNode)AddChild("Loop Block", treeNode.ChildNodes[1]);
            AsString = "While Loop";
        }
    }
}
