/*
 * Generates the C# class for a single gRPC-backed service process and writes it into the owner's
 * Process folder, beside the Client folder used by the client writer. OutputClass computes the
 * path and writes the file on every call, with no existence check. WriteClassDefinition lays out
 * the file in a fixed order: usings, namespace, internal usings, class declaration, properties,
 * constructor and the ExecuteForwardProcessing override, then separate inputs and outputs classes.
 * The emitted process calls the generated {Owner}Client's service method with its Inputs and
 * stores the result in Outputs.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

using System.Collections.Generic;
using System.IO;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer {
    public class GrpcServiceProcessWriter : ServiceProcessWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode, List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode ) {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, grpcServiceProcessDeclarationNode );
            // The namespace passed is the gRPC service reference namespace, the same one the
            // client writer wraps {Owner}Client in.
            var csClassDefinition = WriteClassDefinition( sourceCodeContext, grpcServiceProcessDeclarationNode, serviceProcessInputs, serviceProcessOutputsNode, grpcServiceProcessDeclarationNode.QualifiedNameNode.GrpcServiceReferenceSpecificNamespace );
            FileWriter.Write( outputFilePath, csClassDefinition );
        }

        /// <summary>
        /// Matches the client path up to the owner folder, then ends in
        /// Process\{ProcessSpecificName}.cs; with OutputPath "out", library "Lib", owner "Orders"
        /// and process name "PlaceOrder" it yields
        /// out\Library\Lib\GrpcServiceReference\Orders\Process\PlaceOrder.cs.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode ) {
            var outputFilePath = $"{sourceCodeContext.OutputPath}\\Library";
            var libraryName = grpcServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = $"{outputFilePath}\\{libraryName}";
            outputFilePath = $"{outputFilePath}\\GrpcServiceReference";
            outputFilePath = $"{outputFilePath}\\{grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}";
            return $"{outputFilePath}\\Process\\{grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}.cs";
        }

        public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase, List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode, string serviceReferenceNamespace ) {
            var stringWriter =  new StringWriter();
            var rawSourceCodeContext = sourceCodeContext.CreateCopy();
            WriteUsingSection( rawSourceCodeContext, stringWriter );

            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "namespace {0} {{", serviceReferenceNamespace );
            rawSourceCodeContext.IncreaseTab();

            WriteInternalUsingSection( rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );
            WriteClassDeclaration(rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase);

            // Members go one level deeper than the class declaration written just above.
            rawSourceCodeContext.IncreaseTab();

            WriteClassProperties( rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );
            WriteProcessConstructor(rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase);
            WriteExecuteProcess(rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase);

            rawSourceCodeContext.DecreaseTab();
            // After one DecreaseTab this brace sits at the class-declaration level and ends the
            // member block; the inputs and outputs classes that follow are written at that same
            // level, still inside the namespace.
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );

            stringWriter.WriteLine();
            WriteInputsClass( rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase, serviceProcessInputs);
            WriteOutputsClass( rawSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase, serviceProcessOutputsNode);

            // The second DecreaseTab returns to the namespace line's level, so this brace closes
            // the namespace.
            rawSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// The emitted override returns the process itself on success; on failure it adds the
        /// result of HandleException to Outputs.Validations and throws a ValidationResultException
        /// carrying those validations.
        /// </summary>
        protected static void WriteExecuteProcess( SourceCodeContext sourceCodeContext, StringWriter stringWriter, ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase ) {
            var rawSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "/// Entry point for Service Processing" );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );
            rawSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "try {" );
            rawSourceCodeContext.IncreaseTab();
            // For OwnerName "Orders" and ServiceMethod "Submit" these lines produce "var
            // OrdersClient = new OrdersClient();" and "Outputs = OrdersClient.Submit( Inputs );",
            // so the service method's return value must be assignable to Outputs.
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "var {0}Client = new {0}Client();", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "Outputs = {0}Client.{1}( Inputs );", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName, serviceProcessDeclarationNodeBase.ServiceProcessBodyNode.ServiceMethod );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "return this;" );
            rawSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            rawSourceCodeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "Outputs.Validations.Add( HandleException( exception ) );" );
            // This WriteLine call has no format arguments, so {0} is written literally and is
            // filled in when the generated code runs, by string.Format with the process Name.
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
            rawSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // Two levels were opened, for the method body and the try/catch bodies; this last
            // DecreaseTab returns to the method's own level for its closing brace.
            rawSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
