/*
 * Builds the AST node for a not-exist queries list, wrapping every parse child as a
 * NotExistQueryLookupMethodCallNode in source order.
 */
namespace VelroLor.Grammar.Process.Node
{
    using Irony.Ast;
    using Irony.Parsing;
    using System.Collections.Generic;
    using VelroLor.Grammar.Common.Node;

    public abstract class NotExistQueriesNode : AstNodeBase<SourceCodeContext>
    {
        public List<NotExistQueryLookupMethodCallNode> NotExistQueryLookupMethodCallNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // A fresh list is created on each Init, so an empty parse node gives an empty list
            // rather than null.
            NotExistQueryLookupMethodCallNodes = new List<NotExistQueryLookupMethodCallNode>();

            foreach (var child in treeNode.ChildNodes)
            {
                // Each child's role is its grammar term name. A child whose AST node is of another
                // type makes the cast throw.
                NotExistQueryLookupMethodCallNodes.Add((NotExistQueryLookupMethodCallNode)AddChild(child.Term.Name, child));
            }

            this.AsString = "Not Exist Queries";
        }
    }
}
