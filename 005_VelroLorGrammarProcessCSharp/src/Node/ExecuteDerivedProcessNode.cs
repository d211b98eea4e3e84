/*
 * Generates the C# that runs a derived process inside a #region: a variable for the process taken
 * from an entity, its input assignments, then a try around StartProcessing with a
 * ValidationResultException catch. GenerateSource calls WriteVariableDeclaration before
 * WriteExecuteMethod. That order matters because the declaration step sets ProcessVariableName,
 * which the execute step and every assignment line embed. Each step builds its text in its own
 * StringWriter and makes its indentation changes on a copy of the context.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node {

    public class ExecuteDerivedProcessNode : Process.Node.ExecuteDerivedProcessNode {

        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            // The region label uses the raw ProcessName, not the variable name; "".PadLeft(n)
            // yields n spaces, so an indentation amount of 8 puts eight spaces before #region.
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Execute {0} Process", ProcessName );
            cSharpStringWriter.WriteLine();

            cSharpStringWriter.Write( WriteVariableDeclaration( sourceCodeContext ) );

            cSharpStringWriter.Write( WriteExecuteMethod( sourceCodeContext ) );

            cSharpStringWriter.WriteLine();
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );
            return cSharpStringWriter.ToString();
        }

        public string WriteVariableDeclaration( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            // The replacement is registered on the caller's context, not on the copy made below,
            // and the returned name becomes ProcessVariableName for all later lines.
            ProcessVariableName = sourceCodeContext.AddNameReplacement( ProcessName, BuildProcessVariableName() );
            var processBodySourceCodeContext = sourceCodeContext.CreateCopy();
            // The entity expression comes from the entity assignment's initializer, so the
            // declaration reads var <process variable> = <entity expression>.<process-specific
            // name>;.
            var entityName = EntityVariableAssignmentNode.InitializerValueNode.GenerateSource( processBodySourceCodeContext );

            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "var {0} = {1}.{2};",
                ProcessVariableName, entityName, ProcessName.GetProcessSpecificName() );

            WriteVariableAssignments( cSharpStringWriter, processBodySourceCodeContext );

            return cSharpStringWriter.ToString();
        }

        public string WriteExecuteMethod( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            // The copy is indented one tab for the try body and dedented before the closing brace,
            // so it is back at the starting level when WriteProcessBody writes the catch.
            var buildResultVariablesSourceCodeContext = sourceCodeContext.CreateCopy();
            cSharpStringWriter.WriteLine( "".PadLeft( buildResultVariablesSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            buildResultVariablesSourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( buildResultVariablesSourceCodeContext.CurrentIndentationAmount ) +
                "{0}.StartProcessing();", ProcessVariableName );
            // Validations from a run that finishes without throwing are merged into this process's
            // Outputs; a thrown ValidationResultException goes to the catch instead.
            cSharpStringWriter.WriteLine( "".PadLeft( buildResultVariablesSourceCodeContext.CurrentIndentationAmount ) +
                "Outputs.Validations.AddRange( {0}.Outputs.Validations );", ProcessVariableName );
            buildResultVariablesSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( buildResultVariablesSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpStringWriter.Write( WriteProcessBody( buildResultVariablesSourceCodeContext ) );

            return cSharpStringWriter.ToString();
        }

        private string WriteProcessBody( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            var processBodySourceCodeContext = sourceCodeContext.CreateCopy();

            // This catch has to follow the try written by WriteExecuteMethod directly, or the
            // generated C# will not compile.
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
            processBodySourceCodeContext.IncreaseTab();

            // In the generated catch the handler's statements run first, then the merge, then the
            // error check, so a rethrown exception carries the whole Outputs.Validations list and
            // not only the caught one's.
            cSharpStringWriter.Write( ValidationResultHandlerNode.GenerateSource( processBodySourceCodeContext ) );
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) +
                "Outputs.Validations.AddRange( validationResultException.Validations );" );

            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
            processBodySourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) +
                "throw new ValidationResultException( string.Format( \"Processing {0} resulted in an error\", Name ), Outputs.Validations );" );
            processBodySourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "}" );

            processBodySourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( processBodySourceCodeContext.CurrentIndentationAmount ) + "}" );
            return cSharpStringWriter.ToString();
        }

        private void WriteVariableAssignments( TextWriter cSharpStringWriter, SourceCodeContext sourceCodeContext ) {
            // With a variable named p, this line reads p.Inputs.EventRegistration =
            // Inputs.EventRegistration; before the three replacement passes run.
            var eventRegistration = string.Format( "{0}.Inputs.EventRegistration = Inputs.EventRegistration;", ProcessVariableName );
            eventRegistration = SyntaxReplacer.PerformKeywordReplacements( eventRegistration );
            eventRegistration = SyntaxReplacer.PerformNullableIndicatorReplacements( eventRegistration );
            eventRegistration = SyntaxReplacer.PerformProcessNameReplacement( eventRegistration, sourceCodeContext.ProcessNameReplacementList );
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}", eventRegistration );

            // With no assignment nodes the loop writes nothing, but the event registration and
            // overridden validations lines are still emitted.
            foreach ( var variableAssignment in VariableAssignmentsNode.VariableAssignmentNodes ) {
                // BuildVariableAssignmentLine supplies the text after Inputs., and the trailing
                // semicolon is added here.
                var variableAssignmentLine = string.Format( "{0}.Inputs.{1};",
                   ProcessVariableName,
                   VariableAssignmentNode.BuildVariableAssignmentLine( sourceCodeContext, variableAssignment ) );
                variableAssignmentLine = SyntaxReplacer.PerformKeywordReplacements( variableAssignmentLine );
                variableAssignmentLine = SyntaxReplacer.PerformNullableIndicatorReplacements( variableAssignmentLine );
                variableAssignmentLine = SyntaxReplacer.PerformProcessNameReplacement( variableAssignmentLine, sourceCodeContext.ProcessNameReplacementList );
                cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}", variableAssignmentLine );
            }

            // Unlike the lines above, this line gets only the process name replacement, not the
            // keyword or nullable indicator passes.
            var overriddenValidationsLine = string.Format( "{0}.OverriddenValidations = OverriddenValidations;", ProcessVariableName );
            overriddenValidationsLine = SyntaxReplacer.PerformProcessNameReplacement( overriddenValidationsLine, sourceCodeContext.ProcessNameReplacementList );
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}", overriddenValidationsLine );

        }
    }
}
