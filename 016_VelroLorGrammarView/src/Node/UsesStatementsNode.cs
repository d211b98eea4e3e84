/*
 * Collects uses statements: each parse child becomes a UsesStatementNode child and is kept in
 * source order. A parse node with no children yields an empty, non-null list.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class UsesStatementsNode : AstNodeBase<SourceCodeContext>
    {

        public List<UsesStatementNode> UsesStatementNodes { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            UsesStatementNodes = new List<UsesStatementNode>();
            foreach (var childNode in treeNode.ChildNodes)
            {
                // The cast throws InvalidCastException if a child was built as some other node
                // type.
                UsesStatementNodes.Add((UsesStatementNode)AddChild("Uses statement", childNode));
            }
            AsString = "Uses Statements";
        }
    }
}
