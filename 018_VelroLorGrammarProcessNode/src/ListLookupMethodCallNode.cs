using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a list_lookup_method_call in the grammar.
    /// </summary>
    public abstract class ListLookupMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// A convenience string on the lookup method to use in the definition.
        /// </summary>
        public string LookupMethod { get; set; }

        /// <summary>
        /// Gets or sets the OrderByNode.
        /// </summary>
        public OrderByNode OrderByNode { get; set; }

        /// <summary>
        /// Gets or sets the DynamicOrderByNode.
        /// </summary>
        public DynamicOrderByNode DynamicOrderByNode { get; set; }

        /// <summary>
        /// Gets or sets the MaximumNumberOfResultsNode.
        /// </summary>
        public MaximumNumberOfResultsNode MaximumNumberOfResultsNode { get; set; }

        /// <summary>
        /// Gets or sets the SearchCriteriaExpressionsNode.
        /// </summary>
        public SearchCriteriaExpressionsNode SearchCriteriaExpressionsNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The lookup method name comes from the second child and is also used as AsString.
            LookupMethod = treeNode.ChildNodes[1].FindTokenAndGetText();

            // Children are read by fixed position, 2 to 5, so optional order-by and maximum-result
            // rules must still take their positions in the parse tree.
            SearchCriteriaExpressionsNode = (SearchCriteriaExpressionsNode)AddChild(
                    "Search Criteria Expressions", treeNode.ChildNodes[2]);
            OrderByNode = (OrderByNode)AddChild("OrderBy", treeNode.ChildNodes[3]);
            DynamicOrderByNode = (DynamicOrderByNode)AddChild(
                "Dynamic Order By", treeNode.ChildNodes[4]);
            MaximumNumberOfResultsNode = (MaximumNumberOfResultsNode)AddChild(
                    "Maximum Results", treeNode.ChildNodes[5]);

            AsString = LookupMethod;
        }
    }
}
