/*
 * Generates a C# process class for a SOAP service process declaration, together with its inputs
 * and outputs classes, and writes it to one file. OutputClass derives the file path from the
 * declaration's qualified name, then calls WriteClassDefinition with the SOAP-reference-specific
 * namespace. WriteClassDefinition opens the namespace and calls helper writers in a fixed order:
 * usings, class declaration, properties, constructor and the execute method, then the inputs and
 * outputs classes after the process class closes. All of them share one StringWriter and receive
 * the context at the indentation where their text belongs. Helpers not defined here come from the
 * ServiceProcessWriter base; this class supplies the path and the execute override that calls the
 * SOAP client.
 */
using System.Collections.Generic;
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.CSharp.Writer.BaseClass;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
	public class SoapServiceProcessWriter : ServiceProcessWriter
	{
		public static void OutputClass( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode, List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode )
		{
			var fileName = PopulateOutputFilePath( sourceCodeContext, soapServiceProcessDeclarationNode );
			var fileContents = WriteClassDefinition( sourceCodeContext, soapServiceProcessDeclarationNode, serviceProcessInputs, serviceProcessOutputsNode, soapServiceProcessDeclarationNode.QualifiedNameNode.SoapServiceReferenceSpecificNamespace );
			FileWriter.Write( fileName, fileContents );
		}

		/// <summary>
		/// Builds the path piece by piece, e.g. "out", library "Lib", owner "Orders" and process
		/// "GetOrder" give "out\Library\Lib\SoapServiceReference\Orders\Process\GetOrder.cs".
		/// </summary>
		private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
		{
			var outputFile = $"{sourceCodeContext.OutputPath}\\Library";

			// The library folder depends on the build's IsImplementation flag passed to
			// GetLibraryName.
			var libraryName = soapServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
			outputFile = $"{outputFile}\\{libraryName}";

			outputFile = $"{outputFile}\\SoapServiceReference";
			outputFile = $"{outputFile}\\{soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}";
			outputFile = $"{outputFile}\\Process\\{soapServiceProcessDeclarationNode.QualifiedNameNode.ProcessSpecificName}.cs";
			return outputFile;
		}

		public static string WriteClassDefinition( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode serviceProcessDeclarationNode, List<VariableDeclarationNode> serviceProcessInputs, ServiceProcessOutputsNode serviceProcessOutputsNode, string serviceReferenceNamespace )
		{
			var stringWriter = new StringWriter();
			var localContext = sourceCodeContext.CreateCopy();

			WriteUsingSection( localContext, stringWriter );

			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "namespace {0} {{", serviceReferenceNamespace );
			// Everything inside the namespace starts one tab deeper than the namespace line.
			localContext.IncreaseTab();

			WriteInternalUsingSection( localContext, stringWriter, serviceProcessDeclarationNode );

			WriteClassDeclaration( localContext, stringWriter, serviceProcessDeclarationNode );

			// The class declaration is written at namespace-member depth; properties, constructor
			// and execute method go one tab deeper.
			localContext.IncreaseTab();

			WriteClassProperties( localContext, stringWriter, serviceProcessDeclarationNode );

			WriteProcessConstructor( localContext, stringWriter, serviceProcessDeclarationNode );

			WriteExecuteProcess( localContext, stringWriter, serviceProcessDeclarationNode );

			// Close Forward process class declaration
			localContext.DecreaseTab();

			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" ); // closed forward process class

			stringWriter.WriteLine();

			// Inputs and outputs classes are written after the process class has closed, so they
			// sit beside it in the namespace rather than nested in it.
			WriteInputsClass( localContext, stringWriter, serviceProcessDeclarationNode, serviceProcessInputs );

			WriteOutputsClass( localContext, stringWriter, serviceProcessDeclarationNode, serviceProcessOutputsNode );

			localContext.DecreaseTab();

			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" ); // closed namespace

			return stringWriter.ToString();
		}

		/// <summary>
		/// Writes the ExecuteForwardProcessing override: build the SOAP client, call the configured
		/// method with Inputs, store the result in Outputs and return the process, or on failure
		/// record a validation and throw.
		/// </summary>
		protected static void WriteExecuteProcess( SourceCodeContext sourceCodeContext, StringWriter stringWriter, SoapServiceProcessDeclarationNode serviceProcessDeclarationNode )
		{
			var localContext = sourceCodeContext.CreateCopy();

			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Entry point for Service Processing" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteForwardProcessing() {" );
			localContext.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();
			// E.g. address "Orders", configuration "cfg", SOAP version "11" and a secure
			// connection emit: var OrdersClient = new OrdersClient( "cfg", "11", true ); the first
			// two values are quoted, while the flag becomes a bare true or false literal.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var {0}Client = new {0}Client( \"{1}\", \"{2}\", {3} );", serviceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName, serviceProcessDeclarationNode.ServiceProcessBodyNode.ConfigurationName, serviceProcessDeclarationNode.ServiceProcessBodyNode.SoapVersion, serviceProcessDeclarationNode.ServiceProcessBodyNode.IsSecureConnection ? "true" : "false" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Outputs = {0}Client.{1}( Inputs );", serviceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName, serviceProcessDeclarationNode.ServiceProcessBodyNode.ServiceMethod );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return this;" );
			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			localContext.IncreaseTab();
			// The exception is turned into a validation entry before the rethrow, so the thrown
			// exception carries it in Outputs.Validations.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Outputs.Validations.Add( HandleException( exception ) );" );
			// This WriteLine has no format arguments, so "{0}" is copied literally and becomes a
			// placeholder that the generated code fills with Name when it runs.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), Outputs.Validations );" );
			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			localContext.DecreaseTab();
			// Closes the method at the indentation the caller passed in, since all tab changes
			// here were made on the local copy.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
		}
	}
}
