/*
 * Builds the AST node for a for-each loop from three children in order: the item variable name,
 * the list name and the loop body. Unlike ForBlockNode, the indices start at 0 and none are
 * skipped.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ForEachBlockNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode ItemQualifiedNameNode { get; set; }
        public QualifiedNameNode ListQualifiedNameNode { get; set; }
        public BlockBodyNode BlockBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ItemQualifiedNameNode = (QualifiedNameNode)AddChild("Item", treeNode.ChildNodes[0]);
            ListQualifiedNameNode = (QualifiedNameNode)AddChild("List", treeNode.ChildNodes[1]);
            BlockBodyNode = (BlockBodyNode)AddChild("Loop Block", treeNode.ChildNodes[2]);

            AsString = "ForEach";
        }
    }
}
