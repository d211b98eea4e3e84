/*
 * Builds an optional dynamic order by clause; an empty parse node leaves
 * DynamicSortAssignmentsNode null.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DynamicOrderByNode : AstNodeBase<SourceCodeContext>
    {
        public DynamicSortAssignmentsNode DynamicSortAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // When any children exist, the sort assignments are read from child 1, so a non-empty
            // clause needs at least two children.
            if (treeNode.ChildNodes.Count > 0)
            {
                this.DynamicSortAssignmentsNode = (DynamicSortAssignmentsNode)this.AddChild("Dynamic Sort Assignments", treeNode.ChildNodes[1]);
            }
            this.AsString = "Dynamic Order By";
        }
    }
}
