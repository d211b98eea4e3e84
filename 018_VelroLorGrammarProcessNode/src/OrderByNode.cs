/*
 * Builds the AST node for an order-by clause, wrapping the sort assignments from parse child 1 and
 * copying up whether any of them refers to a complex property.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class OrderByNode : AstNodeBase<SourceCodeContext>
    {
        public SortAssignmentsNode SortAssignmentsNode { get; set; }

        public bool ContainsComplexPropertyReference { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // An empty parse node leaves SortAssignmentsNode null and the flag false. Child 0 is
            // not read.
            if (treeNode.ChildNodes.Count > 0)
            {
                this.SortAssignmentsNode = (SortAssignmentsNode)AddChild("SortAssignments", treeNode.ChildNodes[1]);
                ContainsComplexPropertyReference = this.SortAssignmentsNode.ContainsComplexPropertyReference;
            }

            this.AsString = "OrderBy";
        }
    }
}
