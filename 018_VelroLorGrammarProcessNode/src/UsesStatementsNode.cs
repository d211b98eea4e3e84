/*
 * Collects every child of a uses-statements parse node as a uses-statement AST child, in source
 * order.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class UsesStatementsNode : AstNodeBase<SourceCodeContext>
    {
        public List<UsesStatementNode> UsesStatementNodes { get; set; }

        /// <summary>
        /// Creating the list here means it is empty rather than null before Init runs or when the
        /// parse node has no children.
        /// </summary>
        protected UsesStatementsNode()
        {
            UsesStatementNodes = new List<UsesStatementNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Multiple uses statements will be processed as children
            foreach (var childNode in treeNode.ChildNodes)
            {
                UsesStatementNodes.Add((UsesStatementNode) AddChild("Uses Statement", childNode));
            }

            AsString = "Uses Statements";
        }
    }
}
