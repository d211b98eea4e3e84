/*
 * Turns an event method call into C#, choosing the shape of the output from EventMethodType. The
 * two process-executing variants and the scheduled variant each declare a result variable before a
 * try, make the call inside it, and close with the catch from WriteCatchBlock. The two validation
 * variants each emit a single statement. BuildProcessInputsText supplies the inputs argument,
 * either as a collection initializer or as null. GenerateSource hands each generator a copy of the
 * context and applies nullable indicator replacement to the combined text.
 */
using VelroLor.Grammar.Common.CodeContext;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Node {
    public class ExecuteEventMethodCallNode : Process.Node.ExecuteEventMethodCallNode {

        public override string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var buildCallSourceCodeContext = sourceCodeContext.CreateCopy();
            var cSharpStringWriter = new StringWriter();

            // An EventMethodType that matches none of the five cases writes nothing, so only the
            // replacement of an empty string is returned.
            switch ( EventMethodType ) {
                case "ProcessOnView":
                    cSharpStringWriter.Write( GenerateProcessOnViewCSharp( buildCallSourceCodeContext ) );
                    break;
                case "ProcessOnEntity":
                    cSharpStringWriter.Write( GenerateProcessOnEntityCSharp( buildCallSourceCodeContext ) );
                    break;
                case "ExecuteScheduled":
                    cSharpStringWriter.Write( GenerateExecuteScheduledCSharp( buildCallSourceCodeContext ) );
                    break;
                case "UpdateValidationResults":
                    // The two validation generators return one line with no newline, hence
                    // WriteLine here; the other three end their text with newlines already and use
                    // Write.
                    cSharpStringWriter.WriteLine( GenerateUpdateValidationResultsCSharp( buildCallSourceCodeContext ) );
                    break;
                case "OverrideValidationResults":
                    cSharpStringWriter.WriteLine( GenerateOverrideValidationResultsCSharp( buildCallSourceCodeContext ) );
                    break;
            }

            // Nullable indicator replacement runs once over the whole output, so the generators
            // below do not apply it themselves.
            return SyntaxReplacer.PerformNullableIndicatorReplacements( cSharpStringWriter.ToString() );
        }

        /// <summary>
        /// All three try-based generators share this catch. The copy is indented once inside the
        /// catch and again inside the if, then dedented in reverse so each closing brace lines up
        /// with its opening line.
        /// </summary>
        public string WriteCatchBlock( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            var catchBlockSourceCodeContext = sourceCodeContext.CreateCopy();

            cSharpStringWriter.WriteLine( "".PadLeft( catchBlockSourceCodeContext.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
            catchBlockSourceCodeContext.IncreaseTab();

            // The handler's statements come first in the generated catch, then the merge, then the
            // error check, so a rethrown exception carries every validation gathered so far.
            cSharpStringWriter.Write( ValidationResultHandlerNode.GenerateSource( catchBlockSourceCodeContext ) );
            cSharpStringWriter.WriteLine( "".PadLeft( catchBlockSourceCodeContext.CurrentIndentationAmount ) + "Outputs.Validations.AddRange( validationResultException.Validations );" );

            cSharpStringWriter.WriteLine( "".PadLeft( catchBlockSourceCodeContext.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
            catchBlockSourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( catchBlockSourceCodeContext.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Processing {0} resulted in an error\", Name ), Outputs.Validations );" );
            catchBlockSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( catchBlockSourceCodeContext.CurrentIndentationAmount ) + "}" );

            catchBlockSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( catchBlockSourceCodeContext.CurrentIndentationAmount ) + "}" );
            return cSharpStringWriter.ToString();
        }

        private string GenerateOverrideValidationResultsCSharp( SourceCodeContext sourceCodeContext ) {
            // Only the user name gets keyword replacement here; the event and validation result
            // names are used exactly as qualified.
            var user = SyntaxReplacer.PerformKeywordReplacements( UserQualifiedNameNode.FullyQualifiedName );
            return string.Format( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "ValidationResult.Override( {0}, {1}, {2} );",
                user, EventQualifiedNameNode.FullyQualifiedName, ValidationResultsQualifiedNameNode.FullyQualifiedName );
        }

        private string GenerateUpdateValidationResultsCSharp( SourceCodeContext sourceCodeContext ) {
            // Emits a single statement without a newline; GenerateSource supplies the line ending.
            return string.Format( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "ValidationResult.Update( {0} );",
                ValidationResultsQualifiedNameNode.FullyQualifiedName );
        }

        private string GenerateProcessOnViewCSharp( SourceCodeContext sourceCodeContext ) {
            // Format for the result variable name: a process-specific name of Approve gives
            // ApproveResult.
            const string processResult = "{0}Result";
            var buildCallSourceCodeContext = sourceCodeContext.CreateCopy();
            var cSharpStringWriter = new StringWriter();
            var fullyNameBusinessProcess = BusinessProcessQualifiedNameNode.ProcessSpecificName;
            var fullyNameUser = SyntaxReplacer.PerformKeywordReplacements( UserQualifiedNameNode.FullyQualifiedName );
            var businessProcessType = BusinessProcessQualifiedNameNode.ProcessSpecificQualifiedName;

            // The result variable is declared and set to null before the try, so it stays in scope
            // after the try and catch.
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                string.Format( "{0} {1} = null;", businessProcessType, string.Format( processResult, fullyNameBusinessProcess ) ) );
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            buildCallSourceCodeContext.IncreaseTab();
            // The business process type appears twice, as the cast target and as a string literal
            // argument; the inputs text may span several lines and is spliced into this single
            // call.
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                string.Format( "{0} = ( {1} ) {2}", string.Format( processResult, fullyNameBusinessProcess ), businessProcessType,
                    "EventProcess.ExecuteUnregisteredViewEvent" ) +
                string.Format( "( \"{0}\", {1}, {2} );", businessProcessType, fullyNameUser, BuildProcessInputsText( buildCallSourceCodeContext ) ) );

            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                "Outputs.Validations.AddRange( " + string.Format( processResult, fullyNameBusinessProcess ) + ".Outputs.Validations );" );

            buildCallSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // By this point the copy has been dedented back to its starting level, so the catch
            // lines up with the try.
            cSharpStringWriter.Write( WriteCatchBlock( buildCallSourceCodeContext ) );

            return cSharpStringWriter.ToString();
        }

        private string GenerateProcessOnEntityCSharp( SourceCodeContext sourceCodeContext ) {
            const string processResult = "{0}Result";
            var buildCallSourceCodeContext = sourceCodeContext.CreateCopy();
            var cSharpStringWriter = new StringWriter();

            // Unlike the user and event names, the entity name gets no keyword replacement; it
            // becomes the receiver of ExecuteEvent.
            var fullyNameEntity = EntityQualifiedNameNode.FullyQualifiedName;
            var fullyNameBusinessProcess = BusinessProcessQualifiedNameNode.ProcessSpecificName;
            var fullyNameUser = SyntaxReplacer.PerformKeywordReplacements( UserQualifiedNameNode.FullyQualifiedName );
            var fullyNameEvent = SyntaxReplacer.PerformKeywordReplacements( EventQualifiedNameNode.FullyQualifiedName );
            var businessProcessType = BusinessProcessQualifiedNameNode.ProcessSpecificQualifiedName;

            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                string.Format( "{0} {1} = null;", businessProcessType, string.Format( processResult, fullyNameBusinessProcess ) ) );
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            buildCallSourceCodeContext.IncreaseTab();
            // Arguments run in the order type name literal, user, event, inputs and effective
            // date; the effective date comes from EffectiveDateNode at the try body's indentation.
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                string.Format( "{0} = ( {1} ) {2}", string.Format( processResult, fullyNameBusinessProcess ), businessProcessType,
                    fullyNameEntity + ".ExecuteEvent" ) +
                string.Format( "( \"{0}\", {1}, {2}, {3}, {4} );", businessProcessType, fullyNameUser, fullyNameEvent,
                    BuildProcessInputsText( buildCallSourceCodeContext ), EffectiveDateNode.GenerateSource( buildCallSourceCodeContext ) ) );

            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                "Outputs.Validations.AddRange( " + string.Format( processResult, fullyNameBusinessProcess ) + ".Outputs.Validations );" );

            buildCallSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpStringWriter.Write( WriteCatchBlock( buildCallSourceCodeContext ) );

            return cSharpStringWriter.ToString();
        }

        private string BuildProcessInputsText( SourceCodeContext sourceCodeContext ) {
            var cSharpStringWriter = new StringWriter();
            var buildProcessInputsSourceCodeContext = sourceCodeContext.CreateCopy();

            // If the input assignments node or its assignments node is missing, the argument is
            // the literal null. A present but empty list instead yields an initializer with no
            // entries.
            if ( InputAssignmentsNode != null && InputAssignmentsNode.VariableAssignmentsNode != null ) {
                // The opening line has no indentation because it continues the call text it is
                // spliced into.
                cSharpStringWriter.WriteLine( "new NameValuePairInputCollection {" );
                var increment = 0;
                buildProcessInputsSourceCodeContext.IncreaseTab();
                foreach ( var variableAssignment in InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes ) {
                    // Doubled braces in the format emit literal braces, so a name total with value
                    // x becomes the entry { "total", x }.
                    cSharpStringWriter.Write( "".PadLeft( buildProcessInputsSourceCodeContext.CurrentIndentationAmount ) + "{{ \"{0}\", {1} }}", variableAssignment.VariableNameNode.GenerateSource( buildProcessInputsSourceCodeContext ), variableAssignment.InitializerValueNode.GenerateSource( buildProcessInputsSourceCodeContext ) );
                    // Every entry except the last gets a trailing comma: with three assignments,
                    // indices 0 and 1 end in a comma and index 2 in a bare newline.
                    if ( increment < InputAssignmentsNode.VariableAssignmentsNode.VariableAssignmentNodes.Count - 1 ) {
                        cSharpStringWriter.WriteLine( "," );
                    } else {
                        cSharpStringWriter.WriteLine();
                    }
                    increment++;
                }
                buildProcessInputsSourceCodeContext.DecreaseTab();
                // The closing brace is written without a newline so the caller can continue the
                // call's argument list on the same line.
                cSharpStringWriter.Write( "".PadLeft( buildProcessInputsSourceCodeContext.CurrentIndentationAmount ) + "}" );
            } else {
                cSharpStringWriter.Write( "null" );
            }

            // Keyword replacement covers the whole inputs text, including the values produced by
            // the initializer nodes.
            return SyntaxReplacer.PerformKeywordReplacements( cSharpStringWriter.ToString() );
        }

        /// <summary>
        /// Scheduled execution returns a VelroLorProcess whose validations are not merged; only a
        /// thrown ValidationResultException reaches Outputs.
        /// </summary>
        private string GenerateExecuteScheduledCSharp( SourceCodeContext sourceCodeContext ) {
            var buildCallSourceCodeContext = sourceCodeContext.CreateCopy();
            var cSharpStringWriter = new StringWriter();

            // The event's short Name forms the result variable's name, while its fully qualified
            // name, without keyword replacement, is the call argument.
            var fullyNameEvent = EventQualifiedNameNode.FullyQualifiedName;
            var nameEvent = EventQualifiedNameNode.Name;
            var fullyNameUser = SyntaxReplacer.PerformKeywordReplacements( UserQualifiedNameNode.FullyQualifiedName );

            // Declared before the try so it stays in scope after the catch; an event named Close
            // gives CloseBaseProcessResult.
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                string.Format( "VelroLorProcess {0}BaseProcessResult = null;", nameEvent ) );
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            buildCallSourceCodeContext.IncreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) +
                string.Format( "{0}BaseProcessResult = EventProcess.ExecuteScheduled( {1}, {2} );", nameEvent, fullyNameEvent, fullyNameUser ) );
            buildCallSourceCodeContext.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( buildCallSourceCodeContext.CurrentIndentationAmount ) + "}" );

            cSharpStringWriter.Write( WriteCatchBlock( buildCallSourceCodeContext ) );
            return cSharpStringWriter.ToString();
        }
    }
}
