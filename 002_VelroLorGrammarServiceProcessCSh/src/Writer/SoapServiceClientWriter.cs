using System;
using System.IO;

using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.ServiceProcess.Node;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer
{
    public class SoapServiceClientWriter
    {
        public static void OutputClass( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            string outputFilePath = PopulateOutputFilePath( sourceCodeContext, soapServiceProcessDeclarationNode );

            if ( !File.Exists( outputFilePath ) )
            {
                string fileContents = WriteClassDefinition( sourceCodeContext, soapServiceProcessDeclarationNode );

                FileWriter.Write( outputFilePath, fileContents );
            }
        }

        private static string PopulateOutputFilePath( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            string outputPath = $"{sourceCodeContext.OutputPath}\\Library";

            string libraryName = soapServiceProcessDeclarationNode.QualifiedNameNode.GetLibraryName( sourceCodeContext.Build.IsImplementation );
            outputPath = $"{outputPath}\\{libraryName}";
            outputPath = $"{outputPath}\\SoapServiceReference";
            outputPath = $"{outputPath}\\{soapServiceProcessDeclarationNode.QualifiedNameNode.OwnerName}";

            return $"{outputPath}\\Client\\{soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName}Client.cs";
        }

        private static string WriteClassDefinition( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            StringWriter result = new StringWriter();
            SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();

            result.Write( WriteUsingSection( tempSourceCodeContext ) );

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "namespace {0} {{", soapServiceProcessDeclarationNode.QualifiedNameNode.SoapServiceReferenceSpecificNamespace );
            tempSourceCodeContext.IncreaseTab();

            result.Write( WriteServiceInterface( tempSourceCodeContext, soapServiceProcessDeclarationNode ) );
            result.Write( WriteServiceClient( tempSourceCodeContext, soapServiceProcessDeclarationNode ) );

            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return result.ToString();
        }

        private static string WriteUsingSection( SourceCodeContext sourceCodeContext )
        {
            StringWriter result = new StringWriter();

            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.CodeDom.Compiler;" );
            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Diagnostics;" );
            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel;" );
            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel.Channels;" );
            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.ServiceModel.Description;" );
            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using System.Text;" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            result.WriteLine();

            return result.ToString();
        }

        private static string WriteServiceInterface( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            StringWriter result = new StringWriter();
            SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// {0} Interface", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "[GeneratedCode( \"System.ServiceModel\", \"4.0.0.0\" )]" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "[XmlSerializerFormat]" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "[ServiceContract( Namespace =\"{0}\", ConfigurationName = \"{1}.{2}\" )]", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceNamespace, soapServiceProcessDeclarationNode.QualifiedNameNode.Namespace, soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public partial interface I{0} {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// {0}Channel Interface", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "[GeneratedCode( \"System.ServiceModel\", \"4.0.0.0\" )]" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public interface I{0}Channel : I{0}, IClientChannel {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();

            return result.ToString();
        }

        private static string WriteServiceClient( SourceCodeContext sourceCodeContext, SoapServiceProcessDeclarationNode soapServiceProcessDeclarationNode )
        {
            StringWriter result = new StringWriter();
            SourceCodeContext tempSourceCodeContext = sourceCodeContext.CreateCopy();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// {0} Client", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "[DebuggerStepThrough]" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "[GeneratedCode( \"System.ServiceModel\", \"4.0.0.0\" )]" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public partial class {0}Client : ClientBase<I{0}>, I{0} {{", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            tempSourceCodeContext.IncreaseTab();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "#if NET472" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client() {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( string endpointConfigurationName ) : base( endpointConfigurationName ) {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( string endpointConfigurationName, string remoteAddress ) : base( endpointConfigurationName, remoteAddress ) {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( string endpointConfigurationName, EndpointAddress remoteAddress ) : base( endpointConfigurationName, remoteAddress ) {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( Binding binding, EndpointAddress remoteAddress ) : base( binding, remoteAddress ) {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( string configurationName, string soapVersion, bool isSecureConnection ) : base( configurationName ) {{}}", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );

            tempSourceCodeContext.DecreaseTab();
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Implement this partial method to configure the service endpoint." );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"serviceEndpoint\">   The endpoint to configure. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"clientCredentials\"> The client credentials. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "static partial void ConfigureEndpoint( ServiceEndpoint serviceEndpoint, ClientCredentials clientCredentials );" );
            result.WriteLine();
            
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes a new instance of the <see cref=\"{0}\"/> class.", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"configurationName\">  The configuration name. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"soapVersion\">        The soap version. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"isSecureConnection\"> The is secure connection. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( string configurationName, string soapVersion, bool isSecureConnection ) :", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "base( GetEndpointBinding( soapVersion, isSecureConnection ), new EndpointAddress( AppSettings.Instance.GetSoapServiceBaseUrl( configurationName ) ) ) {" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "this.Endpoint.Name = \"{0}\";", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ConfigureEndpoint( this.Endpoint, this.ClientCredentials );" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes a new instance of the <see cref=\"{0}\"/> class.", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"remoteAddress\"> The remote address. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"soapVersion\">        The soap version. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( Uri remoteAddress, string soapVersion ) :", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "base( GetEndpointBinding( soapVersion, remoteAddress.Scheme == Uri.UriSchemeHttps ), new EndpointAddress( remoteAddress ) ) {" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "this.Endpoint.Name = \"{0}\";", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ConfigureEndpoint( this.Endpoint, this.ClientCredentials );" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes a new instance of the <see cref=\"{0}\"/> class.", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"remoteAddress\"> The remote address. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"soapVersion\">        The soap version. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( EndpointAddress remoteAddress, string soapVersion ) :", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "base( GetEndpointBinding( soapVersion, remoteAddress.Uri.Scheme == Uri.UriSchemeHttps ), remoteAddress ) {" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "this.Endpoint.Name = \"{0}\";", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ConfigureEndpoint( this.Endpoint, this.ClientCredentials );" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes a new instance of the <see cref=\"{0}\"/> class.", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"binding\">       The binding. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"remoteAddress\"> The remote address. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public {0}Client( Binding binding, EndpointAddress remoteAddress ) :", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "base( binding, remoteAddress ) {" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "this.Endpoint.Name = \"{0}\";", soapServiceProcessDeclarationNode.ServiceProcessBodyNode.ServiceAddressName );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ConfigureEndpoint( this.Endpoint, this.ClientCredentials );" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Gets the endpoint binding." );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"soapVersion\">        The soap version. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"isSecureConnection\"> The is secure connection. </param>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <returns> The <see cref=\"Binding\"/>. </returns>" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "private static Binding GetEndpointBinding( string soapVersion, bool isSecureConnection ) {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( soapVersion.Equals( \"SOAP11\", StringComparison.OrdinalIgnoreCase ) ) {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "var result = new BasicHttpBinding {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MaxBufferSize = int.MaxValue," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MaxReceivedMessageSize = int.MaxValue," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "AllowCookies = false," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "CloseTimeout = new TimeSpan( 0, 1, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "OpenTimeout = new TimeSpan( 0, 1, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ReceiveTimeout = new TimeSpan( 0, 10, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "SendTimeout = new TimeSpan( 0, 1, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "BypassProxyOnLocal = false," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "TextEncoding = Encoding.UTF8," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "UseDefaultWebProxy = true" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "};" );
            result.WriteLine();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( isSecureConnection ) {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "result.Security.Mode = BasicHttpSecurityMode.Transport;" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "return result;" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "var result = new CustomBinding() {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "CloseTimeout = new TimeSpan( 0, 1, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "OpenTimeout = new TimeSpan( 0, 1, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ReceiveTimeout = new TimeSpan( 0, 10, 0 )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "SendTimeout = new TimeSpan( 0, 1, 0 )" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "};" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "var textBindingElement = new TextMessageEncodingBindingElement {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MessageVersion = MessageVersion.CreateVersion( EnvelopeVersion.Soap12, AddressingVersion.None )," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "};" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "result.Elements.Add( textBindingElement );" );
            result.WriteLine();

            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( isSecureConnection ) {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "var httpsBindingElement = new HttpsTransportBindingElement {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "AllowCookies = false," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MaxBufferSize = int.MaxValue," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MaxReceivedMessageSize = int.MaxValue," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "BypassProxyOnLocal = false," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "UseDefaultWebProxy = true" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "};" );
            result.WriteLine();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "result.Elements.Add( httpsBindingElement );" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "var httpBindingElement = new HttpTransportBindingElement {" );
            tempSourceCodeContext.IncreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "AllowCookies = false," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MaxBufferSize = int.MaxValue," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "MaxReceivedMessageSize = int.MaxValue," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "BypassProxyOnLocal = false," );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "UseDefaultWebProxy = true" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "};" );
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "result.Elements.Add( httpBindingElement );" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            result.WriteLine();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "return result;" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "#endif" );
            tempSourceCodeContext.DecreaseTab();
            result.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

            return result.ToString();
        }
    }
}
