/*
 * Collects each child of a declarations parse node as a variable-declaration AST child, in source
 * order.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class VariableDeclarationsNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }

        /// <summary>
        /// Creating the list here means the node reports an empty list rather than null when the
        /// parse node has no children.
        /// </summary>
        protected VariableDeclarationsNode()
        {
            VariableDeclarationNodes = new List<VariableDeclarationNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            if (treeNode.ChildNodes.Count > 0)
            {
                foreach (var childNode in treeNode.ChildNodes)
                {
                    VariableDeclarationNodes.Add((VariableDeclarationNode)AddChild("Variable Declaration", childNode));
                }
            }

            AsString = "Variable Declarations";
        }
    }
}
