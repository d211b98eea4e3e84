/*
 * Builds the AST node for a block's declaration list and is used by both the inputs and the
 * outputs nodes.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class VariableDeclarationsNode : AstNodeBase<SourceCodeContext>
    {
        protected VariableDeclarationsNode()
        {
            VariableDeclarationNodes = new List<VariableDeclarationNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Init starts a new list, so the declarations come only from this parse node, whatever
            // the constructor's list held.
            VariableDeclarationNodes = new List<VariableDeclarationNode>();

            // Each child is one declaration in source order; with zero children the list stays
            // empty.
            foreach (var childNode in treeNode.ChildNodes)
            {
                var variableDeclaration = (VariableDeclarationNode)AddChild("Variable Declaration", childNode);
                VariableDeclarationNodes.Add(variableDeclaration);
            }

            AsString = "Variable Declarations";
        }

        public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }
    }
}
