/*
 * Generates a C# source file holding a partial interface and a partial REST client class for one
 * service owner named by a RestServiceProcessDeclarationNode. OutputClass builds the target path
 * and, only when no file exists there, assembles the text through WriteClassDefinition.
 * WriteClassDefinition writes the using block, opens the namespace, and appends the interface and
 * client text one indentation level in. Each writer pads its lines with the number of spaces given
 * by CurrentIndentationAmount, and raises or lowers that count around nested braces.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer {
    public class RestServiceClientWriter {
        /// <summary>
        /// Generation is skipped when a file already sits at the computed path, so a client file
        /// that exists is left unchanged by later calls.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {
            var outputFilePath = PopulateOutputFilePath( sourceCodeContext, restServiceProcessDeclarationNode );

            if ( File.Exists( outputFilePath ) == false ) {
                var classDefinition = WriteClassDefinition( sourceCodeContext, restServiceProcessDeclarationNode );
                FileWriter.Write( outputFilePath, classDefinition );
            }
        }

        /// <summary>
        /// This method is public, and it takes its indentation from the context passed in, which
        /// WriteClassDefinition has already raised by one tab. The "{{}}" in the format string
        /// emits a literal empty body: OwnerName "Orders" and ProjectName "Shop" give "public
        /// partial interface IOrders : IShopRestClient {}".
        /// </summary>
        public static string WriteServiceInterface( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {
            var output = new StringWriter();

            var source = sourceCodeContext.CreateCopy();

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// <summary>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "///  " );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// {0} Service Interface", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "///  " );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// </summary>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "public partial interface I{0} : I{1}RestClient {{}}", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName, sourceCodeContext.Project.ProjectName );
            output.WriteLine();

            return output.ToString();
        }

        /// <summary>
        /// Folders are joined with backslashes, and the library segment comes from GetLibraryName
        /// given Build.IsImplementation. For OutputPath "out", library name "Core" and OwnerName
        /// "Orders", the result is
        /// "out\Library\Core\RestServiceReference\Orders\Client\OrdersClient.cs".
        /// </summary>
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {
            var outputFilePath = string.Format( "{0}\\Library", sourceCodeContext.OutputPath );
            var libraryName = restServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, libraryName );
            outputFilePath = string.Format( "{0}\\RestServiceReference", outputFilePath );
            outputFilePath = string.Format( "{0}\\{1}", outputFilePath, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            return string.Format( "{0}\\Client\\{1}Client.cs", outputFilePath, restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
        }

        /// <summary>
        /// The namespace line is written at the starting indentation of the value returned by
        /// CreateCopy. IncreaseTab then puts the interface and client one level deeper, and
        /// DecreaseTab before the closing brace brings the count back so that brace aligns with the
        /// namespace line. The two calls must stay paired, or the closing brace lands at the wrong
        /// column.
        /// </summary>
        private static string WriteClassDefinition( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {
            var output = new StringWriter();

            var source = sourceCodeContext.CreateCopy();

            // The using block goes out before the namespace opens, at the starting indentation.
            output.Write( WriteUsingSection( source ) );

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "namespace {0} {{", restServiceProcessDeclarationNode.QualifiedNameNode.RestServiceReferenceSpecificNamespace );

            source.IncreaseTab();

            output.Write( WriteServiceInterface( source, restServiceProcessDeclarationNode ) );
            output.Write( WriteServiceClient( source, restServiceProcessDeclarationNode ) );

            source.DecreaseTab();

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "}" );

            return output.ToString();
        }
        /// <summary>
        /// Emits three using directives and a blank line, and the third directive is built from the
        /// project name: "Shop" gives "using Shop.RestServiceReference;".
        /// </summary>
        private static string WriteUsingSection( SourceCodeContext sourceCodeContext ) {
            var output = new StringWriter();

            output.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                              "using Configuration;" );
            output.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                              "using VelroLor.Core.Configuration;" );
            output.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) +
                              "using {0}.RestServiceReference;", sourceCodeContext.Project.ProjectName );
            output.WriteLine();

            return output.ToString();
        }

        /// <summary>
        /// Writes the client class, which derives from the project's RestClient base and implements
        /// the interface written by WriteServiceInterface, plus one GetBaseUrl override. Two
        /// IncreaseTab calls nest the method body inside the class, and the two matching
        /// DecreaseTab calls close the method and then the class, each at its own level.
        /// </summary>
        private static string WriteServiceClient( SourceCodeContext sourceCodeContext, RestServiceProcessDeclarationNode restServiceProcessDeclarationNode ) {

            var output = new StringWriter();

            var source = sourceCodeContext.CreateCopy();

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// <summary>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "///  " );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// {0} Service Client", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "///  " );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// </summary>" );
            // OwnerName fills {0} twice: "Orders" with project "Shop" gives "public partial class
            // OrdersClient : ShopRestClient, IOrders {".
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "public partial class {0}Client : {1}RestClient, I{0} {{", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName,
                              source.Project.ProjectName );
            output.WriteLine();
            source.IncreaseTab();
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              @"/// <summary>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "///" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// The get base url." );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "///" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// </summary>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// <param name=\"serviceAddressName\"> The service address name. </param>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// <returns>" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// The <see cref=\"string\"/>." );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "/// </returns>" );
            // This line is written with no format arguments, so its single brace goes out
            // literally and needs no "{{" escape.
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "public override string GetBaseUrl( string serviceAddressName ) {" );
            source.IncreaseTab();
            // Preprocessor lines are written without padding, so they start at column zero. The
            // generated method reads the base URL through AppSettings when NET5_0 is defined and
            // through Settings when NET472 is, passing the owner name as a quoted literal along
            // with serviceAddressName.
            output.WriteLine( @"#if NET5_0" );
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "return AppSettings.Instance.GetRestServiceBaseUrl(\"{0}\", serviceAddressName );", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            output.WriteLine( @"#elif NET472" );

            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "return Settings.Instance.GetRestServiceBaseUrl(\"{0}\", serviceAddressName );", restServiceProcessDeclarationNode.QualifiedNameNode.OwnerName );
            output.WriteLine( "#endif" );
            source.DecreaseTab();
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "}" );
            source.DecreaseTab();
            output.WriteLine( "".PadLeft( source.CurrentIndentationAmount ) +
                              "}" );

            return output.ToString();
        }
    }
}
