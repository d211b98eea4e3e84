/*
 * Generates the C# source for a gRPC service client: a partial service-contract interface and a
 * client class, written once per service owner under the library's GrpcServiceReference folder.
 * OutputClass works out the target path and skips generation entirely when that file already
 * exists. Otherwise it builds the text from the using section, a namespace block, the interface
 * and the client class, in that order. Each writer returns a string from its own StringWriter and
 * indents by padding to the context's CurrentIndentationAmount, with IncreaseTab and DecreaseTab
 * around each nested block.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

using System.IO;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer {
    public class GrpcServiceClientWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode ) {
            var outputFileName = PopulateOutputFilePath( sourceCodeContext, grpcServiceProcessDeclarationNode );
            // An existing client file is left as it is, so once generated it is never overwritten
            // by later runs; only removing the file makes it be generated again.
            var doesTargetFileExist = File.Exists( outputFileName );
            if ( !doesTargetFileExist ) {
                var csClassDefinition = WriteClassDefinition( sourceCodeContext, grpcServiceProcessDeclarationNode );
                FileWriter.Write( outputFileName, csClassDefinition );
            }
        }

        /// <summary>
        /// Builds the path with backslash separators. For OutputPath "out", library "Lib" and
        /// OwnerName "Orders" the result is
        /// out\Library\Lib\GrpcServiceReference\Orders\Client\OrdersClient.cs; the library segment
        /// depends on whether the build is an implementation build.
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode ) {
            var outputFilePath = $"{sourceCodeContext.OutputPath}\\Library";
            var libraryName = grpcServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = $"{outputFilePath}\\{libraryName}";
            outputFilePath = $"{outputFilePath}\\GrpcServiceReference";
            outputFilePath = $"{outputFilePath}\\{grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}";
            return $"{outputFilePath}\\Client\\{grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}Client.cs";
        }

        private static string WriteClassDefinition( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode ) {
            var stringWriter =  new StringWriter();
            var rawSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.Write( WriteUsingSection( rawSourceCodeContext ) );

            // The doubled brace in the format string is an escape that writes one literal opening
            // brace after the namespace name.
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "namespace {0} {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.GrpcServiceReferenceSpecificNamespace );
            rawSourceCodeContext.IncreaseTab();

            stringWriter.Write( WriteServiceInterface( rawSourceCodeContext, grpcServiceProcessDeclarationNode ) );
            stringWriter.Write( WriteServiceClient( rawSourceCodeContext, grpcServiceProcessDeclarationNode ) );

            // Decreasing before the closing brace lines it up with the namespace line written
            // above.
            rawSourceCodeContext.DecreaseTab();

            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );
            return stringWriter.ToString();
        }

        private static string WriteUsingSection( SourceCodeContext sourceCodeContext ) {
            var stringWriter =  new StringWriter();
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Diagnostics;" );
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            stringWriter.WriteLine();
            // The generated file imports a namespace formed from the project name plus
            // ".GrpcServiceReference", e.g. "using Shop.GrpcServiceReference;" for project Shop.
            stringWriter.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using {0}.GrpcServiceReference;", sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();

            return stringWriter.ToString();
        }

        private static string WriteServiceInterface( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode ) {
            var stringWriter =  new StringWriter();
            var rawSourceCodeContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "[ServiceContract( Name =\"{0}\", Namespace =\"{1}\" )]", grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.GrpcServiceName, grpcServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceNamespace );
            // The interface is emitted with an empty body and marked partial, so any members must
            // come from other partial declarations of I{Owner}; the ServiceContract attribute
            // above carries the service name and namespace from the body node.
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "public partial interface I{0} {{}}", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine();

            return stringWriter.ToString();
        }

        private static string WriteServiceClient( SourceCodeContext sourceCodeContext, GrpcServiceProcessDeclarationNode grpcServiceProcessDeclarationNode ) {
            var stringWriter =  new StringWriter();
            var rawSourceCodeContext = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "[DebuggerStepThrough]" );
            // For OwnerName "Orders" and project "Shop" this writes "public partial class
            // OrdersClient : ShopGrpcClient<IOrders>, IOrders {", reusing argument {0} three
            // times.
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "public partial class {0}Client : {1}GrpcClient<I{0}>, I{0} {{", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName, sourceCodeContext.Project.ProjectName );
            stringWriter.WriteLine();
            rawSourceCodeContext.IncreaseTab();

            // The constructor hands the owner name as a string to the base constructor, e.g. base(
            // "Orders" ).
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client() : base( \"{0}\" ) {{}}", grpcServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            stringWriter.WriteLine();

            rawSourceCodeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( rawSourceCodeContext.CurrentIndentationAmount ) + "}" );
            return stringWriter.ToString();
        }
    }
}
