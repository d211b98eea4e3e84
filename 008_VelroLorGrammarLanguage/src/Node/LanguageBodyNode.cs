/*
 * Builds the AST node for the language body. It attaches the body-level assignment list and the
 * KeyValues block as children, then reads the body-level assignments into Locale and IsPreview.
 * Assignments inside the KeyValues block are not read here.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System;
using System.Collections.Generic;

namespace VelroLor.Grammar.Language.Node
{
    public abstract class LanguageBodyNode : AstNodeBase<SourceCodeContext>
    {
        public string Locale { get; set; }
        public bool IsPreview { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public KeyValuesBlockNode KeyValuesBlockNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.VariableAssignmentsNode = this.AddChild("Variable Assignments", treeNode.ChildNodes[0]) as VariableAssignmentsNode;
            this.KeyValuesBlockNode = this.AddChild("Key Values", treeNode.ChildNodes[1]) as KeyValuesBlockNode;

            // Only the body-level list is scanned. With no assignments, Locale stays null and
            // IsPreview stays false.
            this.PopulateProperties(this.VariableAssignmentsNode.VariableAssignmentNodes);
        }

        /// <summary>
        /// The loop assigns in source order, so a repeated identifier overwrites the earlier value.
        /// Any identifier other than Locale or Preview throws.
        /// </summary>
        private void PopulateProperties(List<VariableAssignmentNode> variableAssignmentNodes)
        {
            foreach (var variableAssignmentNode in variableAssignmentNodes)
            {
                var value = variableAssignmentNode.Value;

                switch (variableAssignmentNode.VariableIdentifier)
                {
                    case "Locale":
                        this.Locale = value.RemoveQuotes();

                        break;

                    case "Preview":
                        // Value keeps its quotes, so only the exact text "Yes" in quotes sets
                        // true. "yes" gives false because the comparison is case-sensitive.
                        this.IsPreview = value == @"""Yes""";

                        break;

                    default:
                        throw new Exception("Unknown property: " + variableAssignmentNode.VariableIdentifier);
                }
            }
        }
    }
}
