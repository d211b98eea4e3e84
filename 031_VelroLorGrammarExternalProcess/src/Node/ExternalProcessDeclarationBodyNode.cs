/*
 * Builds the AST node for an external-process body from its two parse children, the Uses
 * statements and the variable assignments. It then copies the value of the assignment named
 * ProcessName into a string property.
 */
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class ExternalProcessDeclarationBodyNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Child order follows the body rule: index 0 holds the Uses list and index 1 the
            // assignments, and either may be empty.
            UsesStatementsNode = (UsesStatementsNode) AddChild("Uses Statements", treeNode.ChildNodes[0]);
            VariableAssignmentsNode = (VariableAssignmentsNode) AddChild("External Process Method Call Node", treeNode.ChildNodes[1]);

            // Must run after the assignments child is built, because it reads that node's list.
            PopulateVariables(VariableAssignmentsNode);

            AsString = "External process body";
        }

        private void PopulateVariables(VariableAssignmentsNode variableAssignmentsNode)
        {
            ProcessName = PopulateVariable(variableAssignmentsNode, nameof(ProcessName));
        }

        /// <summary>
        /// Returns the value of the first assignment whose name equals variableName exactly, or an
        /// empty string when none matches. For example, with ProcessName = "calc" present the
        /// result is calc, and with it absent the result is "".
        /// </summary>
        private string PopulateVariable(VariableAssignmentsNode variableAssignmentsNode, string variableName)
        {
            var value = string.Empty;

            var variableAssignment =
                variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(
                    currentVariableAssignmentNode => currentVariableAssignmentNode.VariableName == variableName);

            if (variableAssignment != null)
                value = variableAssignment.VariableValue.RemoveQuotes();

            return value;
        }

        public UsesStatementsNode UsesStatementsNode { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public string ProcessName { get; set; }
    }
}
