/*
 * Builds the AST node for a data lookup call. The lookup method's text comes from child 0, then
 * search criteria, static order by, dynamic order by and result limit come from children 1 to 4 in
 * that fixed order.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DataLookupMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string LookupMethod { get; set; }

        public OrderByNode OrderByNode { get; set; }

        public DynamicOrderByNode DynamicOrderByNode { get; set; }

        public MaximumNumberOfResultsNode MaximumNumberOfResultsNode { get; set; }

        public SearchCriteriaExpressionsNode SearchCriteriaExpressionsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // FindTokenAndGetText takes the text of the first token under child 0, and that text
            // also becomes the node's display text below.
            this.LookupMethod = treeNode.ChildNodes[0].FindTokenAndGetText();
            this.SearchCriteriaExpressionsNode = (SearchCriteriaExpressionsNode)this.AddChild("Search Criteria Expressions", treeNode.ChildNodes[1]);
            this.OrderByNode = (OrderByNode)this.AddChild("OrderBy", treeNode.ChildNodes[2]);
            this.DynamicOrderByNode = (DynamicOrderByNode)this.AddChild("Dynamic Order By", treeNode.ChildNodes[3]);
            this.MaximumNumberOfResultsNode = (MaximumNumberOfResultsNode)this.AddChild("Maximum Results", treeNode.ChildNodes[4]);

            this.AsString = this.LookupMethod;
        }
    }
}
