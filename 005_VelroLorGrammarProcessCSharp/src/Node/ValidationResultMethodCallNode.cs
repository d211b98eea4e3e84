/*
 * Turns a result-handler method name into one indented call on a generated variable named
 * validationResultException. That variable must be in scope where this text is placed. Only
 * "Override" and "Suppress" are accepted.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ValidationResultMethodCallNode : Process.Node.ValidationResultMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            var stringWriter = new StringWriter();
            var newSourceCodeContext = sourceCodeContext.CreateCopy();

            switch ( MethodName )
            {
                case "Override":
                    // "Override" maps to OverrideError and "Suppress" to SuppressError. Matching
                    // is exact and case-sensitive.
                    stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "validationResultException.OverrideError();" );
                    break;

                case "Suppress":
                    stringWriter.WriteLine( string.Empty.PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "validationResultException.SuppressError();" );
                    break;

                default:
                    // Any other method name, including a differently cased one, stops generation
                    // with an ApplicationException.
                    throw new System.ApplicationException( "Unknow process error result method" );
            }

            return stringWriter.ToString();
        }
    }
}
