/*
 * Generates the C# source file for one REST-backed service process: a process class whose forward
 * step delegates to the generated service client, followed by its inputs and outputs classes.
 * OutputClass computes a path under the owner's Process folder and hands the text from
 * WriteClassDefinition to FileWriter.Write. WriteClassDefinition chains writer methods that all
 * append to one StringWriter. It raises the indentation of a context copy before nested members
 * and lowers it before each closing brace, while WriteExecuteProcess supplies the
 * ExecuteForwardProcessing override.
 */
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer {
    public class RestServiceProcessWriter : ServiceProcessWriter {
        /// <summary>
        /// There is no existence check here, so FileWriter.Write is called on every call. The
        /// namespace comes from RestServiceReferenceSpecificNamespace, the same value the client
        /// writer uses for this node, so the generated process can name the client class without
        /// qualification.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode, List<VariableDeclarationNode> serviceProcessInputs,
            ServiceProcessOutputsNode serviceProcessOutputsNode ) {

            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, restServiceProcessDeclarationNode );

            var classDefinition = WriteClassDefinition( sourceCodeContext, restServiceProcessDeclarationNode, serviceProcessInputs, serviceProcessOutputsNode,
             restServiceProcessDeclarationNode.QualifiedNameNode.RestServiceReferenceSpecificNamespace);
            FileWriter.Write( outputFilePath, classDefinition );
        }

        /// <summary>
        /// The path follows the same folder chain as the client file but ends in Process and the
        /// process name. ProcessSpecificName "GetOrder" gives
        /// "out\Library\Core\RestServiceReference\Orders\Process\GetOrder.cs".
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {
            var outputFilePath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );
            var libraryName = restServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, libraryName );
            outputFilePath = string.Format( "{0}\\RestServiceReference", outputFilePath );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

            return string.Format( "{0}\\Process\\{1}.cs", outputFilePath, restServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
        }

        /// <summary>
        /// The layout follows the indentation count. The namespace sits at the start level, the
        /// class declaration one level in, and its properties, constructor and
        /// ExecuteForwardProcessing two levels in. After the class closes, the inputs and outputs
        /// classes follow at one level, and then the namespace brace closes at the start level.
        /// </summary>
        public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase, List<VariableDeclarationNode> serviceProcessInputs,
            ServiceProcessOutputsNode serviceProcessOutputsNode, string serviceReferenceNamespace) {
            var output = new StringWriter();

            var source = sourceCodeContext.CreateCopy();

            WriteUsingSection( source, output );

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "namespace {0} {{", serviceReferenceNamespace );

            source.IncreaseTab();
            WriteInternalUsingSection( source, output, serviceProcessDeclarationNodeBase );
            WriteClassDeclaration( source, output, serviceProcessDeclarationNodeBase );

            source.IncreaseTab();
            WriteClassProperties( source, output, serviceProcessDeclarationNodeBase );
            WriteProcessConstructor( source, output, serviceProcessDeclarationNodeBase );
            WriteExecuteProcess( source, output, serviceProcessDeclarationNodeBase );

            // Steps back to the class level so the closing brace lines up with the class
            // declaration.
            source.DecreaseTab();

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "}" );


            output.WriteLine();
            WriteInputsClass( source, output, serviceProcessDeclarationNodeBase, serviceProcessInputs );

            WriteOutputsClass( source, output, serviceProcessDeclarationNodeBase, serviceProcessOutputsNode );

            // The two earlier increases are matched by two decreases, so the namespace brace
            // returns to the start column.
            source.DecreaseTab();

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "}" );

            return output.ToString();
        }

        /// <summary>
        /// Emits an override that creates the owner's client, assigns the result of the
        /// declaration's ServiceMethod, called with Inputs, to Outputs, and returns the process.
        /// For OwnerName "Orders" and ServiceMethod "GetOrder", the body holds "var OrdersClient =
        /// new OrdersClient();" and "Outputs = OrdersClient.GetOrder( Inputs );".
        /// </summary>
        protected static void WriteExecuteProcess( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase ) {
            var source = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "///" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "/// Entry point for Service Processing" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "///" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "protected override VelroLorProcess ExecuteForwardProcessing() {" );
            source.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "try {" );
            source.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "var {0}Client = new {0}Client();", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "Outputs = {0}Client.{1}( Inputs );", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName, serviceProcessDeclarationNodeBase.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "return this;" );
            source.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "}" );
            // SwaggerException is caught before Exception because C# rejects a catch clause for a
            // derived type placed after one for its base type.
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "catch ( SwaggerException swaggerException ) {" );
            source.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "Outputs.Validations.Add( HandleSwaggerException( swaggerException ) );" );
            // This WriteLine has no format arguments, so "{0}" reaches the generated code
            // literally, where string.Format fills in the process Name at run time. Both handlers
            // add a validation entry to Outputs.Validations before throwing
            // ValidationResultException.
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            source.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "}" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "catch ( Exception exception ) {" );
            source.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "Outputs.Validations.Add( HandleException( exception ) );" );
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            source.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "}" );
            source.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                                    "}" );
        }
    }
}
