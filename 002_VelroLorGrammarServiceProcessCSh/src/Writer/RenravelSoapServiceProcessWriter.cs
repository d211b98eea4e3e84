/*
 * Generates the C# source for a SOAP service process class and saves it to a file. OutputClass
 * builds the target path from the declaration's qualified name, renders the class text with
 * WriteClassDefinition and passes both to FileWriter. WriteClassDefinition writes everything into
 * one StringWriter in a fixed order: usings, a namespace block, the process class with its
 * ExecuteForwardProcessing override, then the inputs and outputs classes. Indentation comes from a
 * context obtained through CreateCopy, and each IncreaseTab is paired with a DecreaseTab before
 * the matching closing brace is written.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    /// <summary>
    /// Helpers such as WriteUsingSection, WriteClassDeclaration and WriteInputsClass are called
    /// without qualification, so they come from the base class.
    /// </summary>
    public class RenravelSoapServiceProcessWriter : RenravelServiceProcessWriter
    {
        /// <summary>
        /// The file path and the generated namespace both come from the same declaration's
        /// QualifiedNameNode, so one declaration yields exactly one file.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode,
                                        List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode 
                                      )
        {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, soapServiceProcessDeclarationNode );
            var classContent = WriteClassDefinition( sourceCodeContext, soapServiceProcessDeclarationNode, serviceProcessInputs
                                                   , serviceProcessOutputsNode, soapServiceProcessDeclarationNode.QualifiedNameNode.SoapServiceReferenceSpecificNamespace );
            FileWriter.Write( outputFilePath, classContent );
        }

        /// <summary>
        /// Builds the path with hard-coded backslash separators. For example, OutputPath "C:\out",
        /// library "Lib", OwnerName "Orders" and ProcessSpecificName "GetOrder" give
        /// "C:\out\Library\Lib\SoapServiceReference\Orders\Process\GetOrder.cs".
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            var outputFilePath  =  $"{sourceCodeContext.OutputPath}\\Library";
            // The library folder depends on Build.IsImplementation, so the same declaration can
            // land in different folders for different builds.
            var library         = soapServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath      = $"{outputFilePath}\\{library}";
            outputFilePath      = $"{outputFilePath}\\SoapServiceReference";
            outputFilePath      = $"{outputFilePath}\\{soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}";

            return $"{outputFilePath}\\Process\\{soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}.cs";
        }

        public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode serviceProcessDeclarationNode
                                                 , List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode
                                                 , string serviceReferenceNamespace
                                                 )
        {
            var stringWriter            = new StringWriter();
            var sourceCodeContextCopy   = sourceCodeContext.CreateCopy();

            WriteUsingSection( sourceCodeContextCopy, stringWriter );

            // PadLeft on an empty string yields CurrentIndentationAmount spaces. The doubled brace
            // escapes the format string, so a literal "{" is written after the namespace name.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0} {{", serviceReferenceNamespace );
            sourceCodeContextCopy.IncreaseTab();

            WriteInternalUsingSection( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode );
            WriteClassDeclaration( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode );
            // This second tab nests the class members inside the class brace. DecreaseTab below
            // returns to namespace level before the class's closing brace is written.
            sourceCodeContextCopy.IncreaseTab();
            WriteClassProperties( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode );
            WriteProcessConstructor( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode );
            WriteExecuteProcess( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            // The inputs and outputs classes are written after the process class closes, so they
            // sit beside it inside the namespace.
            WriteInputsClass( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode, serviceProcessInputs, false );
            WriteOutputsClass( sourceCodeContextCopy, stringWriter, serviceProcessDeclarationNode, serviceProcessOutputsNode, false );

            // Drops back to the outer level so the namespace's closing brace lines up with its
            // opening line.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits the ExecuteForwardProcessing override, which calls the SOAP client and converts
        /// failures into ValidationResultException.
        /// </summary>
        protected static void WriteExecuteProcess( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode serviceProcessDeclarationNode )
        {
            var sourceCodeContextCopy = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Entry point for Service Processing" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );

            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
            sourceCodeContextCopy.IncreaseTab();

            // With OwnerName "Orders", ConfigurationName "cfg", SoapVersion "1.2" and a secure
            // connection, this writes var OrdersClient = new OrdersClient( "cfg", "1.2", true );.
            // The ternary is needed because bool.ToString gives "True", which is not a valid C#
            // literal.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var {0}Client = new {0}Client( \"{1}\", \"{2}\", {3} );",
                                    serviceProcessDeclarationNode.QualifiedNameNode.OwnerName, serviceProcessDeclarationNode.ServiceProcessBodyNode.ConfigurationName,
                                     serviceProcessDeclarationNode.ServiceProcessBodyNode.SoapVersion, serviceProcessDeclarationNode.ServiceProcessBodyNode.IsSecureConnection ? "true" : "false"  );

            // The generated code calls the method named by ServiceMethod, passing Inputs and
            // IsServiceEvent, and stores the result in Outputs.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs = {0}Client.{1}( Inputs, IsServiceEvent );",
                                    serviceProcessDeclarationNode.QualifiedNameNode.OwnerName, serviceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );

            // Any error in the returned validations stops the process and raises an exception
            // instead of returning the generated instance.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( ValidationResultException.ContainsError( Outputs.Validations ) ) {" );
            sourceCodeContextCopy.IncreaseTab();
            // This WriteLine call takes a single string argument, so the {0} inside is written
            // literally and becomes a format placeholder in the generated code.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return this;" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            // The generated code rethrows ValidationResultException unchanged so the general catch
            // below does not wrap it a second time. C# requires this specific catch to come before
            // the general one.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( ValidationResultException ) {" );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw;" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
            // Any other exception is turned into a validation entry by HandleException and then
            // rethrown as ValidationResultException, so callers see a single exception type.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            sourceCodeContextCopy.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "Outputs.Validations.Add( HandleException( exception ) );" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

            // Closes the method body opened at the override signature, returning to the
            // indentation the method started at.
            sourceCodeContextCopy.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        }
    }
}
