/*
 * Writes the shared per-owner gRPC service file: an empty partial interface I{Owner}Service marked
 * [ServiceContract] that extends IRenravelGrpcService, and an empty partial class {Owner}Service
 * implementing it. The file name depends only on the owner. If the file already exists,
 * OutputClass returns without writing and without recording anything. When the file is written,
 * OutputClass adds the owner's namespace string to the static GeneratedGrpcServices list. That
 * list starts out null, so FlushGrpcServiceList must be called before the first OutputClass. The
 * static Get*Uri helpers turn a fully qualified name into a "Protos/{Name}.proto" path, one for
 * processes and one for views.
 */
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;
using Irony.Ast;

namespace VelroLor.Grammar.Process.CSharp.Writer {
	public class GrpcServiceWriter {
		public static string RestApiDocsUri = "rest/api-docs";
		public static string RestUri = "rest";

		/// <summary>
		/// Shared across all calls and null until FlushGrpcServiceList assigns it, so OutputClass
		/// throws a NullReferenceException when it reaches the Add if no flush came first.
		/// </summary>
		public static List<string> GeneratedGrpcServices { get; set; }

		public static void FlushGrpcServiceList() {
			// A new list replaces the old one instead of clearing it, so a caller that kept a
			// reference to the previous list still sees its contents.
			GeneratedGrpcServices = new List<string>();
		}

		public static void OutputClass( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase, GrpcServiceEndpointNode grpcServiceEndpointNode ) {
			string outputFilePath = PopulateOutputFilePath( sourceCodeContext, processDeclarationNodeBase );

			// Because the path depends only on the owner, only the first process of an owner
			// writes the file; files already on disk are never overwritten.
			if( File.Exists( outputFilePath ) ) {
				return;
			}

			string source = GenerateSource( sourceCodeContext, processDeclarationNodeBase, grpcServiceEndpointNode );

			FileWriter.Write( outputFilePath, source );

			// The namespace is recorded only after the file is written, e.g. project "Proj" and
			// owner "Orders" add "Proj.GrpcService.Orders".
			GeneratedGrpcServices.Add( GetGrpcServiceNamespace( sourceCodeContext.Project.ProjectName, processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName ) );
		}

		public static string GetGrpcServiceNamespace( string projectName, string processOwnerName ) {
			return $"{projectName}.GrpcService.{processOwnerName}";
		}

		private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase ) {
			string outputDirectory = $"{sourceCodeContext.OutputPath}\\Library";
			string projectName = processDeclarationNodeBase.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );

			outputDirectory = $"{outputDirectory}\\{projectName}";
			outputDirectory = $"{outputDirectory}\\Service\\GrpcService";
			outputDirectory = $"{outputDirectory}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}";

			// Unlike the contract file, the file name uses OwnerName, not the process Name, which
			// is what makes every process of one owner share this path.
			return $"{outputDirectory}\\{processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName}Service.cs";
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext, ProcessDeclarationNodeBase processDeclarationNodeBase, GrpcServiceEndpointNode grpcServiceEndpointNode ) {
			StringWriter outputContents = new StringWriter();

			SourceCodeContext sourceContextCopy = sourceCodeContext.CreateCopy();

			WriteUsingSection( sourceContextCopy, outputContents );

			WriteNamespace( sourceContextCopy, outputContents );

			sourceContextCopy.IncreaseTab();

			WriteServiceInterface( sourceContextCopy, outputContents, processDeclarationNodeBase, grpcServiceEndpointNode );

			WriteServiceImplementation( sourceContextCopy, outputContents, processDeclarationNodeBase, grpcServiceEndpointNode );

			sourceContextCopy.DecreaseTab();

			// The closing brace uses the caller's context, the indentation the namespace line was
			// written at before IncreaseTab.
			outputContents.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

			return outputContents.ToString();
		}

		private static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );

			outputFile.WriteLine();
		}

		private static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.GrpcService {{", sourceCodeContext.Project.ProjectName );
		}

		private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, GrpcServiceEndpointNode grpcServiceEndpointNode ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Service Contract", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The contract's Name is the bare owner name; the doubled braces after the interface
			// declaration emit an empty "{}" body, so all members come from the other partial
			// declarations.
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "[ServiceContract( Name = \"{0}\" )]", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public partial interface I{0}Service : IRenravelGrpcService {{}}", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );

			outputFile.WriteLine();
		}

		private static void WriteServiceImplementation( SourceCodeContext sourceCodeContext, TextWriter outputFile, ProcessDeclarationNodeBase processDeclarationNodeBase, GrpcServiceEndpointNode grpcServiceEndpointNode ) {
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// {0} Service Implementation", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Both types are partial and empty here; the operation and its implementation are
			// added by the separate contract files written per process.
			outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "public partial class {0}Service : I{0}Service {{}}", processDeclarationNodeBase.ProcessQualifiedNameNode.OwnerName );
		}

		public static string GetGrpcUri( string fullyQualifiedName ) {
			QualifiedName qualifiedName = new QualifiedName(fullyQualifiedName);

			// An empty project name is passed in, so owner "Orders" yields ".GrpcService.Orders",
			// which GetGrpcServiceUri parses again before building the path.
			return GetGrpcServiceUri( GetGrpcServiceNamespace( string.Empty, qualifiedName.OwnerName ) );
		}

		public static string GetViewGrpcUri( string fullyQualifiedName ) {
			QualifiedName qualifiedName = new QualifiedName(fullyQualifiedName);

			// Views build their namespace through ViewSoapServiceWriter from the view owner group
			// and the owner, then share the same proto path step.
			return GetGrpcServiceUri( ViewSoapServiceWriter.GetSoapServiceNamespace( string.Empty, qualifiedName.ViewOwnerGroupName, qualifiedName.OwnerName ) );
		}

		private static string GetGrpcServiceUri( string grpcNamespace ) {
			QualifiedName qualifiedName = new QualifiedName(grpcNamespace);

			// Only the Name part of the re-parsed namespace is used, placed under "Protos/" with a
			// ".proto" extension.
			return $"Protos/{qualifiedName.Name}.proto";
		}
	}
}
