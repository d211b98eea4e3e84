/*
 * Wraps an optional order-by clause. When the parse node has children, the sort assignments are
 * taken from its second child and the first child is left unread; otherwise SortAssignmentsNode
 * stays null.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class OrderByNode : AstNodeBase<SourceCodeContext>
    {
        public SortAssignmentsNode SortAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            if (treeNode.ChildNodes.Count > 0)
            {
                SortAssignmentsNode = (SortAssignmentsNode)AddChild("SortAssignments", treeNode.ChildNodes[1]);
            }

            AsString = "OrderBy";
        }
    }
}
