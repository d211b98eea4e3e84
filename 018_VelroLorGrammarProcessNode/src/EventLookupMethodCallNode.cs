/*
 * Builds an event lookup call whose display text is the lookup's text from child 1 and whose
 * search criteria come from child 2.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EventLookupMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public SearchCriteriaExpressionsNode SearchCriteriaExpressionsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            
            // No separate property keeps the lookup text, so AsString is the only place it is
            // stored.
            this.AsString = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.SearchCriteriaExpressionsNode = (SearchCriteriaExpressionsNode)this.AddChild("Search Criteria Expressions", treeNode.ChildNodes[2]);
        }
    }
}
