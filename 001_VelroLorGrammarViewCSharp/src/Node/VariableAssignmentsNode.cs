/*
 * Renders a list of assignments in order. Before each child it sets the context's shared
 * IsLastAssignment flag so that only the final entry can omit its trailing comma.
 */
using System.CodeDom.Compiler;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class VariableAssignmentsNode : VelroLor.Grammar.View.Node.VariableAssignmentsNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            var stringWriter = new StringWriter();
            // The index is one-based so that it equals Count exactly at the last element.
            var index = 1;

            foreach (var variableAssignmentAstNode in this.VariableAssignmentNodes)
            {
                // The flag is left set after the loop. It stays true when the list was non-empty,
                // for whichever node reads the context next.
                sourceCodeContext.VariableAssignment.IsLastAssignment = index == this.VariableAssignmentNodes.Count;
                stringWriter.Write(variableAssignmentAstNode.GenerateSource(sourceCodeContext));

                index++;
            }

            return stringWriter.ToString();
        }
    }
}
