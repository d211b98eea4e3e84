/*
 * Generates the source of a generic gRPC client class for the current project and writes it to a
 * file under the output path's Library folder. OutputClass builds the file path from the output
 * path and project name, gets the text from GenerateSource, and passes both to FileWriter.
 * GenerateSource emits one line at a time into a StringWriter, prefixing each line with spaces for
 * the indentation of a context copy whose tab level it raises and lowers as blocks open and close.
 * The generated constructor body, like the gRPC-related usings, sits inside #if NET5_0, so on
 * other targets the constructor does nothing and Service keeps its default of null.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer.BaseClass
{
	public class GrpcProjectClientWriter
	{
		public static void OutputClass( SourceCodeContext sourceCodeContext )
		{
			// Backslash-separated path, e.g. OutputPath "out" and ProjectName "Shop" give
			// "out\Library\Shop\GrpcServiceReference\ShopGrpcClient.cs".
			var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\GrpcServiceReference\\{sourceCodeContext.Project.ProjectName}GrpcClient.cs";
			var fileContents = GenerateSource( sourceCodeContext );
			FileWriter.Write( fileName, fileContents );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			var stringWriter = new StringWriter();
			// Every IncreaseTab and DecreaseTab below is applied to this copy rather than to the
			// context passed in.
			var localContext = sourceCodeContext.CreateCopy();

			// "".PadLeft(n) yields n spaces, so each emitted line starts with the copy's current
			// indentation amount.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Net.Http;" );
			stringWriter.WriteLine();
			// The preprocessor lines stay at the outer indentation while the usings between them
			// sit one tab deeper; those usings only take effect when the generated project defines
			// NET5_0.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#if NET5_0" );
			localContext.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using Grpc.Net.Client;" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using Grpc.Net.Client.Web;" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using ProtoBuf.Grpc.Client;" );
			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#endif" );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "namespace {0}.GrpcServiceReference {{", sourceCodeContext.Project.ProjectName );
			localContext.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// " );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// The gRPC client." );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// " );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <typeparam name=\"TServiceContract\"> The service contract type. </typeparam>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public class {0}GrpcClient<TServiceContract> where TServiceContract : class {{", sourceCodeContext.Project.ProjectName );
			// Members of the generated class are indented one tab beyond the class line.
			localContext.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// " );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Gets or sets the service." );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// " );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public TServiceContract Service { get; set; }" );
			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// " );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Initializes a new instance of the <see cref=\"FirstCoreAppGrpcClient{TServiceContract}\"/> class." );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// " );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <param name=\"serviceName\"> The service name. </param>" );
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + " public {0}GrpcClient( string serviceName ) {{", sourceCodeContext.Project.ProjectName );
			localContext.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#if NET5_0" );
			localContext.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var httpHandler = new HttpClientHandler();" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var grpcWebHandler = new GrpcWebHandler( GrpcWebMode.GrpcWebText, httpHandler );" );
			// The generated channel makes gRPC-Web text-mode calls through an HttpClient built on
			// the handler, using a base URL that app settings look up from the serviceName
			// constructor argument.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var channel = GrpcChannel.ForAddress( AppSettings.Instance.GetGrpcServiceBaseUrl( serviceName ), new GrpcChannelOptions { HttpClient = new HttpClient( grpcWebHandler ) } );" );
			// Service is created from the channel as an implementation of TServiceContract, using
			// the ProtoBuf.Grpc.Client extension imported above.
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Service = channel.CreateGrpcService<TServiceContract>();" );
			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#endif" );
			// Dropping back a tab before the brace lines it up with the constructor line it
			// closes.
			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// The last two braces close the class and then the namespace; each DecreaseTab runs
			// first so every brace matches the indentation of the line that opened it.
			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// The whole generated file is returned as one string, ready for OutputClass to write.
			return stringWriter.ToString();
		}
	}
}
