/*
 * Generates the C# text that creates and runs one service process call inside a generated process
 * class, framed by a #region named after the call. GenerateSource joins two parts in order.
 * WriteVariableDeclaration registers a name replacement and emits the object creation, adding an
 * Inputs initializer and IsServiceEvent when assignments exist. WriteExecuteMethod emits a
 * try/catch that starts the call and merges its validations into the enclosing class's Outputs.
 * Indentation is changed only on objects returned by CreateCopy, and each IncreaseTab is matched
 * by a DecreaseTab before the closing brace is written.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class ExecuteRenravelServiceProcessCallWriter
    {
        public static string GenerateSource( SourceCodeContext sourceCodeContext, ExecuteRenravelServiceProcessCallNode executeRenravelServiceProcessCallNode )
        {
            var stringWriter = new StringWriter();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Execute {0} Service", executeRenravelServiceProcessCallNode.QualifiedNameNode.Name );
            stringWriter.WriteLine();
            stringWriter.Write( WriteVariableDeclaration( sourceCodeContext, executeRenravelServiceProcessCallNode ) );
            stringWriter.Write( WriteExecuteMethod( sourceCodeContext, executeRenravelServiceProcessCallNode ) );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns the declaration text. AddNameReplacement registers the call's Name against the
        /// camel-cased ProcessSpecificName on the context passed in, before any copy is taken, and
        /// the value it returns becomes the variable name.
        /// </summary>
        private static string WriteVariableDeclaration( SourceCodeContext sourceCodeContext, ExecuteRenravelServiceProcessCallNode executeRenravelServiceProcessCallNode )
        {
            var stringWriter = new StringWriter();
            var variableName = sourceCodeContext.AddNameReplacement( executeRenravelServiceProcessCallNode.QualifiedNameNode.Name,
                                                                     executeRenravelServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase() );

            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            // With at least one assignment an object initializer is written: the type line ending
            // in "{", the Inputs block, IsServiceEvent, then "};". With none, a plain constructor
            // call is written and IsServiceEvent is not set.
            if ( executeRenravelServiceProcessCallNode.VariableAssignmentsNode.VariableAssignmentNodes.Any() )
            {
                // The type is Namespace.ServiceReferenceNamespace.ProcessSpecificName, so A, B and
                // GetItem with variable v give "var v = new A.B.GetItem {".
                var variableInitialization = $"var {variableName} = new {executeRenravelServiceProcessCallNode.QualifiedNameNode.Namespace}.{executeRenravelServiceProcessCallNode.ServiceReferenceNamespace}.{executeRenravelServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName}" + " {";

                // The initializer is passed as the argument rather than as the format, so its "{"
                // is not read as a format item.
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}", variableInitialization );
                sourceCodeContextCopy.IncreaseTab();

                // Inputs is written first and ends with a comma because IsServiceEvent follows it
                // as the last member.
                WriteVariableAssignments( stringWriter, sourceCodeContextCopy, executeRenravelServiceProcessCallNode );
                WriteIsServiceEvent( stringWriter, sourceCodeContextCopy, executeRenravelServiceProcessCallNode );

                sourceCodeContextCopy.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
            }
            else
            {
                var variableInitialization = $"var {variableName} = new {executeRenravelServiceProcessCallNode.QualifiedNameNode.Namespace}.{executeRenravelServiceProcessCallNode.ServiceReferenceNamespace}.{executeRenravelServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName}();";
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}", variableInitialization );
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Only the exact text Yes after RemoveQuotes yields true; any other value, such as yes or
        /// No, yields false. No trailing comma is written because this is the last member before
        /// "};".
        /// </summary>
        private static void WriteIsServiceEvent( StringWriter stringWriter, SourceCodeContext sourceCodeContextCopy, ExecuteRenravelServiceProcessCallNode executeRenravelServiceProcessCallNode )
        {
            if ( executeRenravelServiceProcessCallNode.IsServiceEvent.RemoveQuotes() == "Yes" )
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "IsServiceEvent = true" );    
            }
            else
            {
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "IsServiceEvent = false" );
            }
        }

        /// <summary>
        /// Emits "Inputs = {", the assignments one tab deeper, and "},". The exclusion for the
        /// call's Name is made on a further copy, so it applies while the assignments are generated
        /// and is not made on the context passed in.
        /// </summary>
        private static void WriteVariableAssignments( StringWriter cSharpStringWriter, SourceCodeContext sourceCodeContext, ExecuteRenravelServiceProcessCallNode executeRenravelServiceProcessCallNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            sourceCodeContextCopy.ExcludeProcessNameReplacement( executeRenravelServiceProcessCallNode.QualifiedNameNode.Name );
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Inputs = {" );
            sourceCodeContextCopy.IncreaseTab();
            cSharpStringWriter.Write( executeRenravelServiceProcessCallNode.VariableAssignmentsNode.GenerateSource( sourceCodeContextCopy ) );
            sourceCodeContextCopy.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}," );
        }

        /// <summary>
        /// Emits a try block that calls StartProcessing on the variable and copies its validations
        /// into Outputs, then a catch for ValidationResultException. The generated code reads
        /// Outputs and Name from the class it is placed in. It also names the variable by
        /// ProcessSpecificName.ToCamelCase() rather than by the value AddNameReplacement returned,
        /// so the two must match.
        /// </summary>
        private static string WriteExecuteMethod( SourceCodeContext sourceCodeContext, ExecuteRenravelServiceProcessCallNode executeRenravelServiceProcessCallNode )
        {
            var cSharpTextWriter      = new StringWriter();
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
            sourceCodeContextCopy.IncreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}.StartProcessing();",
                                        executeRenravelServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase() );
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.Validations.AddRange( {0}.Outputs.Validations );",
                                        executeRenravelServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase() );

            sourceCodeContextCopy.DecreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
            sourceCodeContextCopy.IncreaseTab();
            cSharpTextWriter.Write( executeRenravelServiceProcessCallNode.ValidationResultHandlerNode.GenerateSource( sourceCodeContextCopy ) );
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.Validations.AddRange( validationResultException.Validations );" );

            // Only an exception that ContainsError is rethrown, carrying every validation gathered
            // in Outputs. Otherwise the generated code continues past the catch with those
            // validations kept.
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
            sourceCodeContextCopy.IncreaseTab();
            // This WriteLine has a single argument, so {0} is not substituted here. It reaches the
            // generated string.Format, where Name fills it at run time.
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Processing {0} resulted in an error\", Name ), Outputs.Validations );" );

            sourceCodeContextCopy.DecreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            sourceCodeContextCopy.DecreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            return cSharpTextWriter.ToString();
        }
    }
}
