/*
 * Builds the AST node for a counted loop: child 1 gives the iteration count as a simple parameter
 * value and child 3 gives the loop body; children 0 and 2 are not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ForBlockNode : AstNodeBase<SourceCodeContext>
    {
        public SimpleParameterValueNode SimpleParameterValueNode { get; set; }
        public BlockBodyNode BlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            SimpleParameterValueNode = (SimpleParameterValueNode)AddChild("Number of Iterations", treeNode.ChildNodes[1]);
            BlockBodyNode = (BlockBodyNode)AddChild("Block Body", treeNode.ChildNodes[3]);

            AsString = "For";
        }
    }
}
