/*
 * Writes an event reversal call as an indented statement.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class EventReverseMethodCallNode : Process.Node.EventReverseMethodCallNode
    {
        #region Overridden Public Methods

        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var sourceCode = new System.IO.StringWriter();

            var eventRegistrationName = EventRegistrationQualifiedNameNode.FullyQualifiedName;

            // When the registration name is exactly eventToReverseEventRegistration, it emits a
            // comment, a base.ExecuteReversalProcessing call with fixed argument names, and a
            // blank line. Any other name becomes registration.MethodName( user ); with the node's
            // method name.
            if( eventRegistrationName == "eventToReverseEventRegistration" )
            {
                sourceCode.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "// Reverse the Event" );
                sourceCode.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "base.ExecuteReversalProcessing( eventToReverseEventRegistration, reversingEventRegistration );" );
                sourceCode.WriteLine();
            }
            else
            {
                sourceCode.WriteLine( string.Empty.PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "{0}.{1}( {2} );", eventRegistrationName, MethodName, UserQualifiedNameNode.FullyQualifiedName );
            }

            return sourceCode.ToString();
        }

        #endregion
    }
}
