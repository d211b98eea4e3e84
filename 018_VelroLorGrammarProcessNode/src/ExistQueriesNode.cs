/*
 * Builds a list node in which every parse-tree child becomes an ExistQueryLookupMethodCallNode,
 * kept in source order and labelled by its grammar term name.
 */
using System.Collections.Generic;
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExistQueriesNode : AstNodeBase<SourceCodeContext>
    {
        public List<ExistQueryLookupMethodCallNode> ExistQueryLookupMethodCallNodes { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            AsString = "Exist Queries";

            // Created even when there are no children, so callers get an empty list rather than
            // null.
            ExistQueryLookupMethodCallNodes = new List<ExistQueryLookupMethodCallNode>();
            foreach (var node in treeNode.ChildNodes)
            {
                ExistQueryLookupMethodCallNodes.Add((ExistQueryLookupMethodCallNode)AddChild(node.Term.Name, node));
            }            
        }
    }
}
