/*
 * Emits the C# source for one validation check: a #region containing the test block's code, then
 * an object initializer for a ValidationCheck built from the check's variable assignments, then a
 * ProcessValidationCheck call against Outputs.Validations. Indentation changes happen on a copy of
 * the incoming context. Only the ten assignment names in the switch become properties. Any other
 * name produces no output. The test block must be written before the initializer, because the
 * initializer ends by referring to the test variable it declares.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ValidationCheckNode : Process.Node.ValidationCheckNode
    {
        /// <summary>
        /// Builds the whole region in a StringWriter and returns it as text. Nothing is written to
        /// the caller's context.
        /// </summary>
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            // With ValidationCheckName "AgeCheck" this writes "#region ValidationCheck - AgeCheck"
            // at the current indentation.
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "#region ValidationCheck - {0}", ValidationCheckName );
            stringWriter.WriteLine();

            // The test block declares "<ValidationCheckName>Test". The "Test = ...Test" line below
            // refers to that variable, so this output has to come first.
            stringWriter.Write( ValidationTestBlockNode.GenerateSource( newSourceCodeContext ) );

            // The doubled brace in the format string produces a single literal "{" in the output.
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var {0} = new ValidationCheck {{", ValidationCheckName );
            // The two IncreaseTab calls put the property lines two steps in. The two DecreaseTab
            // calls below bring the context back to its starting level.
            newSourceCodeContext.IncreaseTab();
            newSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Name = \"{0}\",", ValidationCheckName );

            foreach ( Process.Node.VariableAssignmentNode variableAssignmentNode in VariableAssignmentsNode.VariableAssignmentNodes )
            {
                // Names and values are generated with the caller's context, not the indented copy.
                string variableName = variableAssignmentNode.VariableNameNode.GenerateSource( sourceCodeContext );
                string variableValue = variableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext );

                // Matching is exact and case-sensitive. Assignment names not listed here are
                // dropped without any output.
                switch ( variableName )
                {
                    case "Description":
                        stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Description = {0},", variableValue );
                        break;

                    case "Type":
                        // RemoveQuotes is applied so the value can be written as a member after
                        // "ValidationCheckType.", rather than as a string.
                        stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Type = ValidationCheckType.{0},", variableValue.RemoveQuotes() );
                        break;

                    case "SeverityLevel":
                        stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "SeverityLevel = {0},", variableValue );
                        break;

                    case "Message":
                        stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Message = {0},", variableValue );
                        break;

                    case "Fix":
                        stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Fix = {0},", variableValue );
                        break;

                    case "Category":
                        stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Category = {0},", variableValue );
                        break;

                    case "Suppress":
                        // Only the exact generated text "Yes", including its double quotes, gives
                        // true. "No", "yes" or any other value writes false.
                        if ( variableValue == "\"Yes\"" )
                        {
                            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsSuppressed = true," );
                        }
                        else
                        {
                            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsSuppressed = false," );
                        }
                        break;

                    case "Override":
                        if ( variableValue == "\"Yes\"" )
                        {
                            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsOverridden = true," );
                        }
                        else
                        {
                            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsOverridden = false," );
                        }
                        break;

                    case "Overridable":
                        if ( variableValue == "\"Yes\"" )
                        {
                            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsOverridable = true," );
                        }
                        else
                        {
                            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsOverridable = false," );
                        }
                        break;
                }
            }

            // Test is always the last property and takes no trailing comma. Every switch case
            // above ends with a comma, so the initializer stays well formed.
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Test = {0}Test", ValidationCheckName );

            // After one DecreaseTab the closing "};" sits one step in from the opening line. The
            // second call returns to the starting level for the ProcessValidationCheck call.
            newSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );
            newSourceCodeContext.DecreaseTab();

            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ProcessValidationCheck( Outputs.Validations, {0} );", ValidationCheckName );

            stringWriter.WriteLine();
            stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "#endregion" );


            return stringWriter.ToString();
        }
    }
}
