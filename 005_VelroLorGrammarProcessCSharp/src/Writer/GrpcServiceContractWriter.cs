/*
 * Generates a C# source file for one process declaration. The file holds a partial interface
 * I{Owner}Service with a single [OperationContract] method, and a partial class {Owner}Service
 * whose method of the same signature builds a {Name}ServiceProcess, runs it and returns its
 * Outputs. OutputClass first works out the target path, then builds the whole text in memory
 * through GenerateSource and the Write* helpers, and only then hands it to FileWriter.Write.
 * Indentation is tracked in SourceCodeContext objects obtained from CreateCopy, and every
 * IncreaseTab is paired with a DecreaseTab before the matching closing brace is written. Unlike
 * GrpcServiceWriter, this writer does not check whether the target file already exists before
 * writing.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;
using System.IO;

namespace VelroLor.Grammar.Process.CSharp.Writer {
	/// <summary>
	/// Each generated file is named after the process Name, so several processes with the same
	/// owner produce several files, each adding one operation to the same partial interface and
	/// class.
	/// </summary>
	public class GrpcServiceContractWriter {
		public static void OutputClass( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			string outputFilePath = PopulateOutputFilePath( sourceCodeContext, processDeclarationNodeBase );

            string source = GenerateSource(sourceCodeContext, processDeclarationNodeBase);

            FileWriter.Write( outputFilePath, source );
		}

		private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			// The path is assembled with literal backslashes, e.g. OutputPath "C:\out", library
			// "Lib", owner "Orders" and Name "PlaceOrder" give
			// "C:\out\Library\Lib\Service\GrpcService\Orders\PlaceOrderServiceContract.cs".
			string outputDirectory = $"{sourceCodeContext.OutputPath}\\Library";
			// GetLibraryName receives the build's IsImplementation flag, so the same process can
			// map to a different library folder depending on the build mode.
			string projectName = processDeclarationNodeBase.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

			outputDirectory = $"{outputDirectory}\\{projectName}";
			outputDirectory = $"{outputDirectory}\\Service\\GrpcService";
			outputDirectory = $"{outputDirectory}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}";

			return $"{outputDirectory}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.Name}ServiceContract.cs";
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			StringWriter outputContents = new StringWriter();

			// The tab changes below are made on the object returned by CreateCopy, not on the
			// context passed in by the caller.
			SourceCodeContext sourceContextCopy = sourceCodeContext.CreateCopy();

			WriteUsingSection( sourceContextCopy, outputContents, processDeclarationNodeBase );

			WriteNamespace( sourceContextCopy, outputContents );

			// Everything written inside the namespace sits one tab deeper; the matching
			// DecreaseTab comes after both types are written.
			sourceContextCopy.IncreaseTab();

			WriteServiceInterface( sourceContextCopy, outputContents, processDeclarationNodeBase );

			WriteServiceImplementation( sourceContextCopy, outputContents, processDeclarationNodeBase );

			sourceContextCopy.DecreaseTab();

			// The namespace's closing brace takes its indentation from the caller's context rather
			// than the copy, whose tab was raised and then lowered back.
			outputContents.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			return outputContents.ToString();
		}

		private static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );
			// The second using line names {ProjectName}.{Owner}.Service, built from the project
			// and the process owner.
			outputFile.WriteLine( "using {0}.{1}.Service;", sourceCodeContext.Project.ProjectName, processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );

			outputFile.WriteLine();
		}

		private static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			// The doubled brace in the format string emits one literal "{", which the final "}"
			// written by GenerateSource closes.
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.GrpcService {{", sourceCodeContext.Project.ProjectName );
		}

		private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			// This method uses its own further copy, so its IncreaseTab and DecreaseTab pair
			// affects only the lines written here.
			SourceCodeContext sourceContextCopy = sourceCodeContext.CreateCopy();

			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// {0} Service Contract", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "public partial interface I{0}Service {{", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );

			sourceContextCopy.IncreaseTab();

			outputFile.WriteLine();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// {0} Operation Contract", processDeclarationNodeBase.ProcessQualifiedNameNode.ProcessSpecificName );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "[OperationContract]" );
			// The method name comes from the context's ProcessName, while the type names come from
			// the node's Name, e.g. Name "PlaceOrder" and ProcessName "Execute" give
			// "PlaceOrderServiceOutputs Execute( PlaceOrderServiceInputs inputs );".
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "{0}ServiceOutputs {1}( {0}ServiceInputs inputs );", processDeclarationNodeBase.ProcessQualifiedNameNode.Name, sourceContextCopy.ProcessName );

			sourceContextCopy.DecreaseTab();

			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );
			outputFile.WriteLine();
		}

		private static void WriteServiceImplementation( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			SourceCodeContext sourceContextCopy = sourceCodeContext.CreateCopy();

			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// {0} Service Implementation", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			// The class is declared partial with the same owner-based name as the interface, so it
			// can be merged with the other partial declarations written for the same owner in the
			// same namespace.
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "public partial class {0}Service {{", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );

			sourceContextCopy.IncreaseTab();

			outputFile.WriteLine();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// {0} Service Implementation", sourceContextCopy.ProcessName );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			// The signature must match the interface method written above, with the same
			// Name-based types and ProcessName, or the generated class would not satisfy its
			// interface.
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "public {0}ServiceOutputs {1}( {0}ServiceInputs serviceInputs ) {{", processDeclarationNodeBase.ProcessQualifiedNameNode.Name, sourceContextCopy.ProcessName );

			sourceContextCopy.IncreaseTab();

			// The local variable name is the node's Name passed through ToCamelCase with
			// "ServiceProcess" appended.
			string grpcProcessName = $"{processDeclarationNodeBase.ProcessQualifiedNameNode.Name.ToCamelCase()}ServiceProcess";

			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "var {0} = new {1}ServiceProcess {{", grpcProcessName, processDeclarationNodeBase.ProcessQualifiedNameNode.Name );

			sourceContextCopy.IncreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "Inputs = serviceInputs," );
			// This is the last initializer member, so it has no trailing comma; IsServiceEvent is
			// copied from the inputs' IsEvent flag.
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "IsServiceEvent = serviceInputs.IsEvent" );

			sourceContextCopy.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "};" );

			// The generated method calls StartProcessing before reading Outputs, so the returned
			// value is whatever the process left there after running.
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "{0}.StartProcessing();", grpcProcessName );
			outputFile.WriteLine();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "return {0}.Outputs;", grpcProcessName );

			// Three tabs were added (class body, method body, initializer) and one was already
			// removed, so these two DecreaseTab calls close the method and then the class at their
			// own levels.
			sourceContextCopy.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );

			sourceContextCopy.DecreaseTab();
			outputFile.WriteLine( "".PadLeft( sourceContextCopy.CurrentIndentationAmount ) + "}" );
		}
	}
}
