/*
 * Emits a comma-separated list of assignments for use inside an initializer. It clears the
 * standalone and local-declaration flags, so each VariableAssignmentNode falls to its comma branch
 * and writes no delayed property assignments.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class VariableAssignmentsNode : Process.Node.VariableAssignmentsNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            StringWriter stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            newSourceCodeContext.VariableAssignment.IsStandAloneStatement = false;
            newSourceCodeContext.VariableAssignment.IsLocalVariableDeclaration = false;

            int currentVariableAssignmentNode = 1;
            foreach ( Process.Node.VariableAssignmentNode variableAssignmentNode in VariableAssignmentNodes )
            {
                // Only the final item gets IsLastAssignment true. In a list of three, the first
                // two end with "," and the third gets no comma unless AlwaysAddComma is set.
                newSourceCodeContext.VariableAssignment.IsLastAssignment = ( currentVariableAssignmentNode == VariableAssignmentNodes.Count );

                // Every ";" in the generated assignment text is removed, not only a trailing one.
                stringWriter.Write( variableAssignmentNode.GenerateSource( newSourceCodeContext ).Replace( ";", string.Empty ) );
                currentVariableAssignmentNode++;
            }

            return stringWriter.ToString();
        }
    }
}
