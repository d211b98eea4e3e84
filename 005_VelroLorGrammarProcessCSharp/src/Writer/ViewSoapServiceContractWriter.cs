/*
 * Generates the C# source for a view process's SOAP operation and writes it to disk on every call.
 * The file holds a partial interface with one [OperationContract] method and a partial class that
 * implements that method by running the matching service process. OutputClass computes the target
 * path, builds the whole text in memory through GenerateSource, and passes both to
 * FileWriter.Write. GenerateSource calls its helpers in a fixed order: usings, namespace opening,
 * interface, implementation, then the closing brace. Indentation is tracked on contexts obtained
 * from CreateCopy. The interface and class share their names and namespace with those emitted by
 * ViewSoapServiceWriter, so the partial declarations combine.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class ViewSoapServiceContractWriter
    {
        /// <summary>
        /// The path and the source are both derived from the same declaration node. The text is
        /// built completely before anything is written.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            string filePath = PopulateOutputFilePath( sourceCodeContext, viewProcessDeclarationNode );
            string sourceCode = GenerateSource( sourceCodeContext, viewProcessDeclarationNode );

            FileWriter.Write( filePath, sourceCode );
        }

        //------------------------------------------------------------------------------------------------------------------
        // Private Methods
        //------------------------------------------------------------------------------------------------------------------
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            // Segments are joined with backslashes. Example: OutputPath "C:\out", library "Core",
            // group "Admin", owner "User" and Name "Search" give
            // C:\out\Library\Core\View\Service\SoapService\AdminUser\SearchServiceContract.cs.
            string libraryPath = $@"{sourceCodeContext.OutputPath}\Library";
            // The library folder depends on the build's IsImplementation flag, which is passed
            // through to GetLibraryName.
            string libraryName = viewProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            libraryPath = $@"{libraryPath}\{libraryName}";

            libraryPath = $@"{libraryPath}\View\Service\SoapService";
            // The group and owner names are concatenated with no separator, so the folder name
            // matches the emitted interface and class names.
            libraryPath = $@"{libraryPath}\{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}";
            
            return $@"{libraryPath}\{viewProcessDeclarationNode.ProcessQualifiedNameNode.Name}ServiceContract.cs";
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            StringWriter outputFile = new StringWriter();

            // Tab changes are applied to this copy, while the final closing brace is padded with
            // the caller's original indentation.
            SourceCodeContext internalSourceCodeContext = sourceCodeContext.CreateCopy();

            WriteUsingSection( internalSourceCodeContext, outputFile, viewProcessDeclarationNode );
            WriteNamespace( internalSourceCodeContext, outputFile );
            // Nesting the interface and class one level inside the namespace block; the
            // DecreaseTab after them balances this call.
            internalSourceCodeContext.IncreaseTab();
            WriteServiceInterface( internalSourceCodeContext, outputFile, viewProcessDeclarationNode );
            WriteServiceImplementation( internalSourceCodeContext, outputFile, viewProcessDeclarationNode );
            internalSourceCodeContext.DecreaseTab();
            // Closes the namespace block opened by the trailing brace that WriteNamespace writes.
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "}" );

            return outputFile.ToString();
        }

        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            // Unlike the first line, this one is not padded. Example: project "Shop", group
            // "Admin" and owner "User" give "using Shop.View.AdminUser.Service;".
            outputFile.WriteLine( "using {0}.View.{1}{2}.Service;", sourceCodeContext.Project.ProjectName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
            outputFile.WriteLine();
        }

        private static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile )
        {
            // Because format arguments are passed, "{{" is written as a literal "{", which opens
            // the namespace block.
            outputFile.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.View.SoapService {{", sourceCodeContext.Project.ProjectName );
        }

        /// <summary>
        /// Emits a summary comment, then "public partial interface I{group}{owner}" with one
        /// operation. Being partial, it merges with the attribute-bearing declaration of the same
        /// name that ViewSoapServiceWriter emits in the same namespace.
        /// </summary>
        private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            // The IncreaseTab and DecreaseTab below act on this copy and are balanced within the
            // method.
            SourceCodeContext internalSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// {0}{1} Service Contract", viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "public partial interface I{0}{1} {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
            internalSourceCodeContext.IncreaseTab();
            outputFile.WriteLine();

            // Write the ServiceInputs and ServiceOutputs functions
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// {0} Operation Contract", viewProcessDeclarationNode.ProcessQualifiedNameNode.ProcessSpecificName );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "[OperationContract]" );
            // The return and input types come from the node's Name, but the method name comes from
            // the context's ProcessName. Example: Name "Search" and ProcessName "Run" give
            // "SearchServiceOutputs Run( SearchServiceInputs inputs, bool isEvent );".
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "{0}ServiceOutputs {1}( {0}ServiceInputs inputs, bool isEvent );", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, internalSourceCodeContext.ProcessName );

            internalSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
            outputFile.WriteLine();
        }

        /// <summary>
        /// Emits the partial class that carries the method body. Its ": I..." base list is written
        /// only by ViewSoapServiceWriter, so this declaration omits it.
        /// </summary>
        private static void WriteServiceImplementation( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            SourceCodeContext internalSourceCodeContext = sourceCodeContext.CreateCopy();

            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// {0}{1} Service Implementation", viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "public partial class {0}{1} {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName );
            internalSourceCodeContext.IncreaseTab();
            outputFile.WriteLine();

            // Write the constructor
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// {0} Service Implementation", internalSourceCodeContext.ProcessName );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "///" );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The signature must match the interface line above for the combined class to satisfy
            // the contract. Only the parameter name differs (serviceInputs versus inputs), which
            // C# allows.
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "public {0}ServiceOutputs {1}( {0}ServiceInputs serviceInputs, bool isEvent ) {{", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name, internalSourceCodeContext.ProcessName );
            internalSourceCodeContext.IncreaseTab();

            // The local variable's name is built once and reused in the three emitted lines that
            // create, start and read the process, so those lines stay consistent.
            string logVariable = string.Format( "{0}ServiceProcess", viewProcessDeclarationNode.ProcessQualifiedNameNode.Name.ToCamelCase() );

            // The object initializer passes the operation's two arguments to the process. The last
            // assignment has no trailing comma.
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "var {0} = new {1}ServiceProcess {{", logVariable, viewProcessDeclarationNode.ProcessQualifiedNameNode.Name );
            internalSourceCodeContext.IncreaseTab();
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "Inputs = serviceInputs," );
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "IsServiceEvent = isEvent" );
            internalSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "};" );
            // The emitted code calls StartProcessing before it reads Outputs for the return value.
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "{0}.StartProcessing();", logVariable );
            outputFile.WriteLine();
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "return {0}.Outputs;", logVariable );

            // This first DecreaseTab closes the method and the second closes the class, mirroring
            // the IncreaseTab calls made after each opening brace.
            internalSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );

            internalSourceCodeContext.DecreaseTab();
            outputFile.WriteLine( "".PadLeft( internalSourceCodeContext.CurrentIndentationAmount ) + "}" );
        }
    }
}
