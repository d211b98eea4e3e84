/*
 * Renders one assignment as an indented C# line. The line ends in one of three ways, chosen from
 * flags the caller sets on the shared context before each call.
 */
using System.CodeDom.Compiler;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class VariableAssignmentNode : VelroLor.Grammar.View.Node.VariableAssignmentNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var variableAssignmentLine = this.BuildVariableAssignmentLine(sourceCodeContext);

            // Keyword replacement runs on the whole name = value text, so it can affect the
            // variable name as well as the initializer.
            variableAssignmentLine = SyntaxReplacer.PerformKeywordReplacements(variableAssignmentLine);

            // The first matching flag wins. A local declaration becomes var x = y;, a stand-alone
            // statement becomes x = y;, and otherwise the line is treated as an initializer-list
            // entry.
            if (sourceCodeContext.VariableAssignment.IsLocalVariableDeclaration)
            {
                variableAssignmentLine = string.Format("var {0};", variableAssignmentLine);
            }
            else if (sourceCodeContext.VariableAssignment.IsStandAloneStatement)
            {
                variableAssignmentLine = string.Format("{0};", variableAssignmentLine);
            }
            else if (sourceCodeContext.VariableAssignment.AlwaysAddComma || 
                     !sourceCodeContext.VariableAssignment.IsLastAssignment)
            {
                variableAssignmentLine = string.Format("{0},", variableAssignmentLine);
            }

            var stringWriter = new StringWriter();
            stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "{0}", variableAssignmentLine);
            return stringWriter.ToString();
        }

        private string BuildVariableAssignmentLine(SourceCodeContext sourceCodeContext)
        {
            // The initializer node is rendered with the same context, so the flags it sees are the
            // ones set for this assignment.
            var variableAssignmentLine = string.Format("{0} = {1}", this.VariableName, this.InitializerValueNode.GenerateSource(sourceCodeContext));

            // Nullable-indicator replacement is applied only to non-literal initializers. Literal
            // values keep their text as produced.
            if (!this.InitializerValueNode.IsLiteral)
            {
                variableAssignmentLine = SyntaxReplacer.PerformNullableIndicatorReplacements(variableAssignmentLine);
            }

            return variableAssignmentLine;
        }
    }
}
