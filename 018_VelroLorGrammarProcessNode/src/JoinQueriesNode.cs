using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a join_queries rule in the grammar.
    /// </summary>
    public abstract class JoinQueriesNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the list of join queries as strongly typed nodes of type JoinQueryNode.
        /// </summary>
        public List<JoinQueryNode> JoinQueryNodes { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The list is created anew on each Init, so a rule with no queries gives an empty
            // list, not null.
            JoinQueryNodes = new List<JoinQueryNode>();

            // Every child is taken to be a join query, kept in definition order.
            foreach (var joinQueryParseTreeNode in treeNode.ChildNodes)
            {
                JoinQueryNodes.Add((JoinQueryNode) AddChild("Join Query", joinQueryParseTreeNode));
            }

            AsString = "Join Queries";
        }
    }
}
