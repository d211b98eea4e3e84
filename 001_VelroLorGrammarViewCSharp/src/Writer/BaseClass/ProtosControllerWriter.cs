/*
 * Writes an MVC controller to Web\Controllers\ProtosController.cs under the output path; the
 * controller serves .proto schema text for the generated project's gRPC service contracts.
 * OutputClass gets the source from GenerateSource and passes it to FileWriter.Write. The emitted
 * GetProtoFile action takes a name from the route and drops a .proto suffix. It then searches the
 * loaded assemblies for a matching service interface and returns the schema that protobuf-net's
 * SchemaGenerator builds for it. GenerateSource indents each line from the copied context,
 * stepping in and out around every block.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
using System;
using System.Linq;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

public class ProtosControllerWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
        var outputFolderPath = $"{sourceCodeContext.OutputPath}\\Web\\Controllers\\ProtosController.cs";
        var source           = GenerateSource( sourceCodeContext );

        FileWriter.Write( outputFolderPath, source );
    }

    private static String GenerateSource( SourceCodeContext sourceCodeContext ) {
        var             textWriter        = new System.IO.StringWriter();
        // The six IncreaseTab calls below are balanced by six DecreaseTab calls, all made on the
        // copy from CreateCopy rather than on the passed context.
        SourceCodeContext sourceCodeContextCopy = sourceCodeContext.CreateCopy();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Linq;" );
        textWriter.WriteLine();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Mvc;" );
        textWriter.WriteLine();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using ProtoBuf.Grpc.Reflection;" );
        textWriter.WriteLine();

        // Composite formatting inserts the project name here and on the namespace line. On that
        // line the opening brace is written {{, so the formatter emits a single literal brace.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "using {0}.GrpcService;", sourceCodeContextCopy.Project.ProjectName );
        textWriter.WriteLine();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0}.View.Controllers {{", sourceCodeContextCopy.Project.ProjectName );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// The protos controller." );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
        // IgnoreApi = true keeps this controller out of ASP.NET Core's API explorer, so API
        // description tools such as OpenAPI generators do not list it.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[ApiExplorerSettings(IgnoreApi = true)]" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public class ProtosController : BaseController {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// Gets the proto file" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"name\"> The name. </param>" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "/// <returns> The <see cref=\"ActionResult\"/>. </returns>" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[HttpGet]" );
        // This WriteLine passes no format arguments, so {name} is written literally as a route
        // template parameter that binds to the action's name argument. If arguments were added to
        // this call, the formatter would treat {name} as a placeholder.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "[Route( \"/Protos/{name}\" )]" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "public ActionResult GetProtoFile( string name ) {" );
        sourceCodeContextCopy.IncreaseTab();

        // A null or empty name gets a plain-text message through Content rather than a status-code
        // result such as NotFound.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( name ) ) {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return Content( \"Requested proto file not found\", \"text/plain\" );" );
        sourceCodeContextCopy.DecreaseTab();
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        textWriter.WriteLine();

        // The suffix check ignores case. For example, "Order.proto" becomes "Order" before the
        // lookup, which also compares names without regard to case.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( name.EndsWith( \".proto\", StringComparison.OrdinalIgnoreCase ) ) {" );
        sourceCodeContextCopy.IncreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "name = name.Replace( \".proto\", string.Empty );" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        textWriter.WriteLine();

        // SchemaGenerator comes from the imported protobuf-net.Grpc.Reflection namespace and turns
        // a service contract type into .proto text.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var schemaGenerator = new SchemaGenerator();" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var renravelGrpcService = typeof( IRenravelGrpcService );" );
        // The generated code scans the types of every loaded assembly and takes the first
        // interface that matches. It skips IRenravelGrpcService itself. It compares the name after
        // dropping the first character and any "Service". For example, IOrderService becomes
        // "Order", which matches "order" without regard to case.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var grpcServiceInterface = AppDomain.CurrentDomain.GetAssemblies()" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + ".SelectMany( assembly => assembly.GetTypes() )" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + ".FirstOrDefault( type => renravelGrpcService.IsAssignableFrom( type ) && type.IsInterface" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "&& !type.Name.Equals( renravelGrpcService.Name )" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "&& type.Name.Substring( 1 ).Replace( \"Service\", string.Empty ).Equals( name, StringComparison.OrdinalIgnoreCase ) );" );
        textWriter.WriteLine();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "if ( grpcServiceInterface == null ) {" );
        sourceCodeContextCopy.IncreaseTab();

        // The outer C# literal here is a plain string, so the $ and {name} are written as text. In
        // the generated controller they form an interpolated string that echoes the stripped name,
        // for example "Requested order.proto file not found".
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return Content( $\"Requested {name}.proto file not found\", \"text/plain\" );" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        textWriter.WriteLine();

        // GetSchema describes the interface that was found as .proto text, which is returned with
        // the text/plain content type.
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "var protoSchema = schemaGenerator.GetSchema( grpcServiceInterface );" );
        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "return Content( protoSchema, \"text/plain\" );" );

        // This step closes the action body. The remaining steps close the class and then the
        // namespace, and each brace is written at the level its opener used.
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        sourceCodeContextCopy.DecreaseTab();

        textWriter.WriteLine( "".PadLeft( sourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
        return textWriter.ToString();
    }
}
}
