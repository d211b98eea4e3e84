/*
 * Generates the C# text for one service call in a generated process class: a #region holding the
 * creation of the call object and a try/catch that runs it. GenerateSource writes the declaration
 * first, from WriteVariableDeclaration and its WriteVariableAssignments helper, then the try/catch
 * from WriteExecuteMethod. The generated try block uses the variable that the declaration
 * introduced. The name replacement is registered on the caller's context, while indentation
 * changes happen only on objects returned by CreateCopy, each IncreaseTab paired with a
 * DecreaseTab.
 */
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    /// <summary>
    /// Same pattern as the renravel call writer, but the type comes from a supplied qualified name
    /// and no IsServiceEvent member is written.
    /// </summary>
    public class ExecuteServiceProcessCallWriter
    {
        /// <summary>
        /// serviceReferenceQualifiedName is inserted verbatim after new, so it must be a type name
        /// that resolves in the generated file.
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, ExecuteServiceProcessCallNode executeServiceProcessCallNode, string serviceReferenceQualifiedName )
        {
            var stringWriter = new StringWriter();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#region Execute {0} Service", executeServiceProcessCallNode.QualifiedNameNode.Name );
            stringWriter.WriteLine();
            stringWriter.Write( WriteVariableDeclaration( sourceCodeContext, executeServiceProcessCallNode, serviceReferenceQualifiedName ) );
            stringWriter.Write( WriteExecuteMethod( sourceCodeContext, executeServiceProcessCallNode ) );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "#endregion" );

            return stringWriter.ToString();
        }

        private static string WriteVariableDeclaration( SourceCodeContext sourceCodeContext, ExecuteServiceProcessCallNode executeServiceProcessCallNode, string serviceReferenceQualifiedName )
        {
            var stringWriter = new StringWriter();
            // The value AddNameReplacement returns is discarded. The text registered as the
            // replacement is the same ProcessSpecificName.ToCamelCase() used as the variable name
            // in the declaration and in the try block.
            sourceCodeContext.AddNameReplacement( executeServiceProcessCallNode.QualifiedNameNode.Name, executeServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase() );

            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            // With assignments, the object is built with an initializer whose only member is
            // Inputs; with none, a plain constructor call is written. For qualified name
            // A.B.GetItem and variable v the forms are "var v = new A.B.GetItem {" closed by "};",
            // and "var v = new A.B.GetItem();".
            if ( executeServiceProcessCallNode.VariableAssignmentsNode.VariableAssignmentNodes.Any() )
            {
                var variableInitialization = $"var {executeServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase()} = new {serviceReferenceQualifiedName}" + " {";

                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}", variableInitialization );
                sourceCodeContextCopy.IncreaseTab();

                WriteVariableAssignments( stringWriter, sourceCodeContextCopy, executeServiceProcessCallNode );

                sourceCodeContextCopy.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
            }
            else
            {
                var variableInitialization = $"var {executeServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase()} = new {serviceReferenceQualifiedName}();";
                stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}", variableInitialization );
            }

            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits "Inputs = {", the assignments one tab deeper, and a closing "}" with no comma,
        /// since Inputs is the only member of the initializer. The exclusion of the call's Name is
        /// made on a further copy, so it applies while the assignments are generated and not to the
        /// context passed in.
        /// </summary>
        private static void WriteVariableAssignments( StringWriter cSharpStringWriter, SourceCodeContext sourceCodeContext, ExecuteServiceProcessCallNode executeServiceProcessCallNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            sourceCodeContextCopy.ExcludeProcessNameReplacement( executeServiceProcessCallNode.QualifiedNameNode.Name );
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Inputs = {" );
            sourceCodeContextCopy.IncreaseTab();
            cSharpStringWriter.Write( executeServiceProcessCallNode.VariableAssignmentsNode.GenerateSource( sourceCodeContextCopy ) );
            sourceCodeContextCopy.DecreaseTab();
            cSharpStringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }

        /// <summary>
        /// Emits a try block that calls StartProcessing on the variable and merges its validations
        /// into Outputs. The catch then places the handler node's text, merges the exception's
        /// validations, and rethrows only when ContainsError is true. Outputs and Name are read
        /// from the class the text is placed in.
        /// </summary>
        private static string WriteExecuteMethod( SourceCodeContext sourceCodeContext, ExecuteServiceProcessCallNode executeServiceProcessCallNode )
        {
            var cSharpTextWriter      = new StringWriter();
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();

            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
            sourceCodeContextCopy.IncreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "{0}.StartProcessing();",
                                        executeServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase() );
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.Validations.AddRange( {0}.Outputs.Validations );",
                                        executeServiceProcessCallNode.QualifiedNameNode.ProcessSpecificName.ToCamelCase() );

            sourceCodeContextCopy.DecreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( ValidationResultException validationResultException ) {" );
            sourceCodeContextCopy.IncreaseTab();
            cSharpTextWriter.Write( executeServiceProcessCallNode.ValidationResultHandlerNode.GenerateSource( sourceCodeContextCopy ) );
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.Validations.AddRange( validationResultException.Validations );" );

            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( validationResultException.ContainsError() ) {" );
            sourceCodeContextCopy.IncreaseTab();
            // With one argument WriteLine does no formatting, so {0} reaches the generated
            // string.Format and is filled with Name at run time.
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Processing {0} resulted in an error\", Name ), Outputs.Validations );" );

            sourceCodeContextCopy.DecreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            sourceCodeContextCopy.DecreaseTab();
            cSharpTextWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            return cSharpTextWriter.ToString();
        }
    }
}
