using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a join_query in the grammar.
    /// </summary>
    public abstract class JoinQueryNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the search critieria expressions, ordered according to their appearance
        /// in the definition.
        /// </summary>
        public SearchCriteriaExpressionsNode SearchCriteriaExpressionsNode { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The criteria are the second child; the first child is not read here.
            SearchCriteriaExpressionsNode =
                    (SearchCriteriaExpressionsNode) AddChild("Search Criteria Expressions", treeNode.ChildNodes[1]);

            AsString = "Join Query";
        }
    }
}
