/*
 * Generates the attribute-bearing half of a view's SOAP service: an empty partial interface marked
 * [XmlSerializerFormat] and [ServiceContract], and an empty partial class that implements it,
 * marked [ServiceBehavior] and [AspNetCompatibilityRequirements]. Both attributes take their
 * namespace from a gRPC endpoint node. OutputClass writes the file only when it does not already
 * exist, so an existing file is kept as it is. Only in that case does it add the service namespace
 * to GrpcServiceWriter.GeneratedGrpcServices. The members come from the same-named partial
 * declarations that ViewSoapServiceContractWriter emits.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Writer
{
    public class ViewSoapServiceWriter
    {
        /// <summary>
        /// The endpoint node is used only to produce the namespace value for the two attributes.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, GrpcServiceEndpointNode grpcServiceEndpointNode )
        {
            string filePath = PopulateOutputFilePath( sourceCodeContext, viewProcessDeclarationNode );

            // Note: If the source file exists already, it is left as it is
            if ( !File.Exists( filePath ) )
            {
                // If the output file does not exist, generate it and register the service namespace
                string sourceCode = GenerateSource( sourceCodeContext, viewProcessDeclarationNode, grpcServiceEndpointNode );
                FileWriter.Write( filePath, sourceCode );
                // The registered string comes from GetSoapServiceNamespace. Example: project
                // "Shop", group "Admin" and owner "User" give "Shop.View.SoapService.AdminUser".
                GrpcServiceWriter.GeneratedGrpcServices.Add( GetSoapServiceNamespace( sourceCodeContext.Project.ProjectName, viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName, viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName ) );
            }
        }

        /// <summary>
        /// Public, so other code can build the same namespace string that OutputClass registers.
        /// </summary>
        public static string GetSoapServiceNamespace( string projectName, string ownerGroupName, string processOwnerName )
        {
            return $@"{projectName}.View.SoapService.{ownerGroupName}{processOwnerName}";
        }

        //------------------------------------------------------------------------------------------------------------------
        // Private Methods
        //------------------------------------------------------------------------------------------------------------------
        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode )
        {
            string libraryPath = $@"{sourceCodeContext.OutputPath}\Library";
            string libraryName = viewProcessDeclarationNode.ProcessQualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            libraryPath = $@"{libraryPath}\{libraryName}";

            libraryPath = $@"{libraryPath}\View\Service\SoapService";
            // The folder and the file are both named group plus owner, for example
            // ...\SoapService\AdminUser\AdminUser.cs. This is the same folder where the contract
            // writer puts its ServiceContract.cs file.
            return $@"{libraryPath}\{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}\{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName}.cs";
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext, ViewProcessDeclarationNode viewProcessDeclarationNode, GrpcServiceEndpointNode grpcServiceEndpointNode )
        {
            StringWriter outputFile = new StringWriter();

            SourceCodeContext internalSourceCodeContext = sourceCodeContext.CreateCopy();

            WriteUsingSection( internalSourceCodeContext, outputFile );
            WriteNamespace( internalSourceCodeContext, outputFile );
            internalSourceCodeContext.IncreaseTab();
            WriteServiceInterface( internalSourceCodeContext, outputFile, viewProcessDeclarationNode, grpcServiceEndpointNode );
            WriteServiceImplementation( internalSourceCodeContext, outputFile, viewProcessDeclarationNode, grpcServiceEndpointNode );
            internalSourceCodeContext.DecreaseTab();
            // After the interpolated padding, "}}" yields a single literal "}", which closes the
            // namespace block.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}}}" );

            return outputFile.ToString();
        }

        private static void WriteUsingSection( SourceCodeContext sourceCodeContext, TextWriter outputFile )
        {
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.ServiceModel;" );
            // System.ServiceModel.Activation is needed for the AspNetCompatibilityRequirements
            // attribute and its mode enum, which are emitted on the class.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}using System.ServiceModel.Activation;" );

            outputFile.WriteLine();
        }

        private static void WriteNamespace( SourceCodeContext sourceCodeContext, TextWriter outputFile )
        {
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}namespace {sourceCodeContext.Project.ProjectName}.View.SoapService {{" );
        }

        private static void WriteServiceInterface( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, GrpcServiceEndpointNode grpcServiceEndpointNode )
        {
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName} Service Contract" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}[XmlSerializerFormat]" );
            // The namespace text is inserted verbatim from the initializer's generated source. It
            // must therefore be a valid attribute argument expression in the emitted code.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}[ServiceContract( Namespace = {grpcServiceEndpointNode.NamespaceVariableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext )} )]" );
            // "{{}}" yields an empty "{}" body; the operation is declared in the contract writer's
            // partial interface.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public partial interface I{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName} {{}}" );
            outputFile.WriteLine();
        }

        private static void WriteServiceImplementation( SourceCodeContext sourceCodeContext, TextWriter outputFile, ViewProcessDeclarationNode viewProcessDeclarationNode, GrpcServiceEndpointNode grpcServiceEndpointNode )
        {
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// {viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName} Service Implementation" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}///" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
            // The same namespace expression is generated again, so the contract and the behavior
            // carry identical namespace values.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}[ServiceBehavior( Namespace = {grpcServiceEndpointNode.NamespaceVariableAssignmentNode.InitializerValueNode.GenerateSource( sourceCodeContext )} )]" );
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}[AspNetCompatibilityRequirements( RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed )]" );
            // The base-interface list appears only in this declaration, and partial merging
            // applies it to the whole class.
            outputFile.WriteLine( $"{"".PadLeft( sourceCodeContext.CurrentIndentationAmount )}public partial class {viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName} : I{viewProcessDeclarationNode.ProcessQualifiedNameNode.ViewOwnerGroupName}{viewProcessDeclarationNode.ProcessQualifiedNameNode.OwnerName} {{}}" );
        }
    }
}
