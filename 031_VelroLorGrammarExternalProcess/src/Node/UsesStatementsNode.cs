/*
 * Builds the AST node for the list of Uses statements, adding one typed child per parse child in
 * source order.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class UsesStatementsNode : AstNodeBase<SourceCodeContext>
    {
        protected UsesStatementsNode()
        {
            // The list is created before Init runs, so it is empty rather than null when there are
            // no Uses statements.
            UsesStatementNodes = new List<UsesStatementNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The star rule has no delimiter, so every parse child is a Uses statement.
            foreach (var childNode in treeNode.ChildNodes)
            {
                UsesStatementNodes.Add((UsesStatementNode)AddChild("Uses statement", childNode));
            }

            AsString = "Uses Statements";
        }

        public List<UsesStatementNode> UsesStatementNodes { get; set; }
    }
}
