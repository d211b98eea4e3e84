/*
 * Generates the C# source for a gRPC-backed service process class and saves it to a file under the
 * build's output path. OutputClass first builds the target path, then has WriteClassDefinition
 * produce the whole text, and passes both to FileWriter.Write. WriteClassDefinition emits the
 * sections in a fixed order: usings, then the namespace, then the class declaration, properties,
 * constructor and ExecuteForwardProcessing, and finally the Inputs and Outputs classes.
 * Indentation is tracked through a SourceCodeContext obtained from CreateCopy, and each
 * IncreaseTab here is paired with a DecreaseTab before its closing brace.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;
using System;
using System.Collections.Generic;
using System.IO;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    public class RenravelGrpcServiceProcessWriter : RenravelServiceProcessWriter
    {
        /// <summary>
        /// The namespace of the generated file comes from GrpcServiceReferenceSpecificNamespace on
        /// the qualified name, not from sourceCodeContext.
        /// </summary>
        public static void OutputClass
        (
            SourceCodeContext                sourceCodeContext,
            GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode,
            List<VariableDeclarationNode>    serviceProcessInputs,
            ServiceProcessOutputsNode        serviceProcessOutputsNode
        )
        {
            string outputFilePath = PopulateOutputFilePath( sourceCodeContext, grpcServiceProcessDeclarationNode );

            string output = WriteClassDefinition
            (
                sourceCodeContext                        ,
                grpcServiceProcessDeclarationNode        ,
                serviceProcessInputs                     ,
                serviceProcessOutputsNode                ,
                grpcServiceProcessDeclarationNode.QualifiedNameNode.GrpcServiceReferenceSpecificNamespace
            );

            // The file is written in one call with the fully assembled text, so a failure while
            // generating leaves no partial output from this method.
            FileWriter.Write( outputFilePath, output );
        }

        /// <summary>
        /// Builds the path from five segments joined with literal backslashes, for example
        /// OutputPath "C:\Out", library "Lib", owner "Orders" and process "Create" give
        /// C:\Out\Library\Lib\GrpcServiceReference\Orders\Process\Create.cs.
        /// </summary>
        private static string PopulateOutputFilePath
        (
            SourceCodeContext sourceCodeContext, 
            GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode
        )
        {
            string outputFilePath = string.Format( @"{0}\Library", sourceCodeContext.OutputPath );

            // The library segment depends on the build's IsImplementation flag, so the same
            // declaration can land in a different folder for each build kind.
            string libraryName    = grpcServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

            outputFilePath        = string.Format( @"{0}\{1}", outputFilePath, libraryName );
            outputFilePath        = string.Format( @"{0}\GrpcServiceReference", outputFilePath );
            outputFilePath        = string.Format( @"{0}\{1}", outputFilePath, grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );

            return string.Format( @"{0}\Process\{1}.cs", outputFilePath, grpcServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName );
        }

        /// <summary>
        /// Takes the base declaration type and an explicit namespace, so this method needs no
        /// gRPC-specific data of its own and returns the text without writing it anywhere.
        /// </summary>
        public static string WriteClassDefinition
        (
            SourceCodeContext                sourceCodeContext,
            ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase,
            List<VariableDeclarationNode>    serviceProcessInputs,
            ServiceProcessOutputsNode        serviceProcessOutputsNode,
            string                           serviceReferenceNamespace
        )
        {
            StringWriter stringWriter = new StringWriter();

            // The section writers below adjust indentation on this local context, and every
            // section relies on the level left by the one before it.
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

            // Outside namespace - only write usings / codeContext namespace
            WriteUsingSection( localSourceCodeContext, stringWriter );

            // Namespace Definition
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "namespace {0} {{", serviceReferenceNamespace );

            // Namespace Definition
            localSourceCodeContext.IncreaseTab();

            // Internal class - usings, class body
            WriteInternalUsingSection( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );

            // Process class declaration
            WriteClassDeclaration( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );

            // Process class definition
            localSourceCodeContext.IncreaseTab();

            // Process class properties
            WriteClassProperties( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );

            // Process class constructor
            WriteProcessConstructor( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );

            // Execute Forward Processing
            WriteExecuteProcess( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase );

            // Finish Process class definition
            localSourceCodeContext.DecreaseTab();
            // After the DecreaseTab above, this brace sits at the same level as the class
            // declaration and closes the process class.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Write empty line
            stringWriter.WriteLine();

            // ServiceProcess Input/Output classes
            WriteInputsClass( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase, serviceProcessInputs, true );
            // The Inputs and Outputs classes are written after the process class closes but before
            // the namespace closes, so they become sibling classes inside the same namespace.
            WriteOutputsClass( localSourceCodeContext, stringWriter, serviceProcessDeclarationNodeBase, serviceProcessOutputsNode, false );

            // Finish Namespace closure
            localSourceCodeContext.DecreaseTab();
            // The second DecreaseTab returns to the level at which the namespace line was written,
            // so the closing brace lines up with it.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return stringWriter.ToString();
        }

        /// <summary>
        /// Emits the override that performs the call. The generated code creates a client named
        /// after the owner, calls the service method with Inputs and IsServiceEvent, and stores the
        /// result in Outputs. It throws a ValidationResultException when Outputs.Validations holds
        /// an error. Other exceptions are turned into a validation entry through HandleException
        /// and then rethrown the same way.
        /// </summary>
        protected static void WriteExecuteProcess
        (
            SourceCodeContext                 sourceCodeContext,
            StringWriter                      stringWriter,
            ServiceProcessDeclarationNodeBase serviceProcessDeclarationNodeBase
        )
        {
            SourceCodeContext localSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"///" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"/// Entry point for Service Processing" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"///" );
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"/// </summary>" );
            // Each emitted line is prefixed with spaces equal to the current indentation, and the
            // nesting of IncreaseTab and DecreaseTab calls below follows the braces of the
            // generated method.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"protected override VelroLorProcess ExecuteForwardProcessing() {" );

            localSourceCodeContext.IncreaseTab();
                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"try {" );

                localSourceCodeContext.IncreaseTab();
                    // With owner "Orders" and service method "Create", these two lines produce
                    // "var OrdersClient = new OrdersClient();" and "Outputs = OrdersClient.Create(
                    // Inputs, IsServiceEvent );".
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"var {0}Client = new {0}Client();", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName );
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"Outputs = {0}Client.{1}( Inputs, IsServiceEvent );", serviceProcessDeclarationNodeBase.QualifiedNameNode.OwnerName, serviceProcessDeclarationNodeBase.ServiceProcessBodyNode.ServiceMethod );

                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"if ( ValidationResultException.ContainsError( Outputs.Validations ) ) {" );
                    localSourceCodeContext.IncreaseTab();
                        // No format arguments are passed here, so {0} is written literally for the
                        // generated string.Format. The doubled quotes in the verbatim string
                        // become single quote characters in the output.
                        stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"throw new ValidationResultException( string.Format( ""Error processing {0}"", Name ), Outputs.Validations );" );
                    localSourceCodeContext.DecreaseTab();
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"}" );

                    // The generated method returns itself, which satisfies the VelroLorProcess
                    // return type of ExecuteForwardProcessing.
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"return this;" );
                localSourceCodeContext.DecreaseTab();

                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"}" );

                // This catch must come before the general Exception catch. Otherwise the generated
                // code would not compile, and a validation failure raised above would be wrapped a
                // second time.
                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"catch ( ValidationResultException ) {" );
                localSourceCodeContext.IncreaseTab();
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"throw;" );
                localSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"}" );

                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"catch ( Exception exception ) {" );
                localSourceCodeContext.IncreaseTab();
                    // Unexpected exceptions are added to the existing Outputs.Validations, so the
                    // thrown ValidationResultException carries any earlier entries as well as the
                    // converted one.
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"Outputs.Validations.Add( HandleException( exception ) );" );
                    stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"throw new ValidationResultException( string.Format( ""Error processing {0}"", Name ), Outputs.Validations );" );
                localSourceCodeContext.DecreaseTab();
                stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"}" );

            localSourceCodeContext.DecreaseTab();
            // This final DecreaseTab undoes the IncreaseTab made after the method signature, so
            // the closing brace lines up with the declaration.
            stringWriter.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + @"}" );
        }
    }
}
