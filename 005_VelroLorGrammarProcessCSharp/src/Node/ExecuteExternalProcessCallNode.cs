/*
 * Generates C# that creates an external process object with an object initializer, fills its
 * Inputs from the body's variable assignments, and then calls StartProcessing on it.
 * AddNameReplacement maps the qualified name to the camel-cased process-specific name in the
 * context. Its return value names the variable in both the declaration and the StartProcessing
 * call.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node {

    public class ExecuteExternalProcessCallNode : Process.Node.ExecuteExternalProcessCallNode {

        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var sourceCodeWriter = new StringWriter();
            var processName = sourceCodeContext.AddNameReplacement( QualifiedNameNode.Name, QualifiedNameNode.ProcessSpecificName.ToCamelCase() );

            // The doubled brace in the format writes a literal { to open the object initializer.
            sourceCodeWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "var {0} = new {1} {{", processName, QualifiedNameNode.ExternalProcessReferenceSpecificQualifiedName );

            sourceCodeWriter.Write( WriteInputParameters( sourceCodeContext ) );

            sourceCodeWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "};" );
            sourceCodeWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.StartProcessing();", processName );
            return sourceCodeWriter.ToString();
        }

        private string WriteInputParameters( SourceCodeContext sourceCodeContext ) {
            var sourceCodeWriter = new StringWriter();
            var buildInputsSourceCodeContext = sourceCodeContext.CreateCopy();
            // These flags make the assignment nodes emit initializer members followed by commas
            // instead of stand-alone statements.
            buildInputsSourceCodeContext.VariableAssignment.AlwaysAddComma = true;
            buildInputsSourceCodeContext.VariableAssignment.IsStandAloneStatement = false;

            // With no assignments nothing is written here, so the output is an empty initializer:
            // new T { followed by };.
            if ( ExecuteExternalProcessBodyNode.VariableAssignmentsNode.VariableAssignmentNodes.Count > 0 ) {
                var variableCount = 1;
                buildInputsSourceCodeContext.IncreaseTab();
                sourceCodeWriter.WriteLine( "".PadLeft( buildInputsSourceCodeContext.CurrentIndentationAmount ) + "Inputs = {" );
                buildInputsSourceCodeContext.IncreaseTab();
                foreach ( var assignment in ExecuteExternalProcessBodyNode.VariableAssignmentsNode.VariableAssignmentNodes ) {
                    // On the last assignment the comma flag is cleared and the last-assignment
                    // flag is set. With two assignments, the first is generated with
                    // AlwaysAddComma true and the second with it false.
                    if ( variableCount == ExecuteExternalProcessBodyNode.VariableAssignmentsNode.VariableAssignmentNodes.Count ) {
                        buildInputsSourceCodeContext.VariableAssignment.AlwaysAddComma = false;
                        buildInputsSourceCodeContext.VariableAssignment.IsLastAssignment = true;
                    }
                    sourceCodeWriter.Write( assignment.GenerateSource( buildInputsSourceCodeContext ) );
                    variableCount++;
                }
                buildInputsSourceCodeContext.DecreaseTab();
                // The Inputs brace closes without a comma because Inputs is the only member of the
                // outer initializer.
                sourceCodeWriter.WriteLine( "".PadLeft( buildInputsSourceCodeContext.CurrentIndentationAmount ) + "}" );
                buildInputsSourceCodeContext.DecreaseTab();
            }

            return sourceCodeWriter.ToString();
        }
    }
}
