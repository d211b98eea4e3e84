/*
 * Abstract AST node that collects a VariableDeclarationNode for each parse child, in order, into
 * one list.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node
{
    /// <summary>
    /// Represents a Declaration of Variables in a Service Process.
    /// </summary>
    public abstract class VariableDeclarationsNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableDeclarationNode> VariableDeclarationNodes { get; set; }

        protected VariableDeclarationsNode()
        {
            // Allocating here means the list is empty, not null, before Init runs.
            VariableDeclarationNodes = new List<VariableDeclarationNode>();
        }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Replacing the list means repeated Init calls do not pile up entries from an earlier
            // parse.
            VariableDeclarationNodes = new List<VariableDeclarationNode>();

            foreach (ParseTreeNode childNode in treeNode.ChildNodes)
            {
                // Each child must build a VariableDeclarationNode, otherwise the cast throws.
                var variableDeclarationNode = (VariableDeclarationNode)AddChild("Variable Declaration", childNode);
                VariableDeclarationNodes.Add(variableDeclarationNode);
            }

            AsString = "Variable Declarations";
        }
    }
}
