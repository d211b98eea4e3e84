/*
 * Generates the source of a static GrpcConfiguration class and writes it to
 * Web\Utility\GrpcConfiguration.cs under the context's output path. OutputClass builds the path,
 * asks GenerateSource for the text and hands both to FileWriter. GenerateSource writes the text
 * line by line into a StringWriter. Each line is prefixed with spaces taken from a copied context,
 * whose indentation is raised before each nested block and lowered before that block's closing
 * brace. At run time, the emitted extension method finds service types by reflection and maps each
 * one as a gRPC service with a CORS policy. After that, it maps the code-first reflection service.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    using System.IO;
    using Common.CodeContext;
    using Common.Utility;

    public class GrpcConfigurationWriter {
        /// <summary>
        /// The separators are hard-coded backslashes, so the path is always built in Windows form.
        /// For example, an OutputPath of Out gives Out\Web\Utility\GrpcConfiguration.cs.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext) {
            var outputLocation = $"{sourceCodeContext.OutputPath}\\Web\\Utility\\GrpcConfiguration.cs";
            var source = GenerateSource(sourceCodeContext);

            FileWriter.Write(outputLocation, source);
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext) {
            using(var stringWriter = new StringWriter()) {
                // Indentation is changed only on this copy, so the caller's context keeps its
                // level after generation. The six IncreaseTab calls below are matched by six
                // DecreaseTab calls.
                var copy = sourceCodeContext.CreateCopy();

                // PadLeft on an empty string yields as many spaces as the current indentation
                // amount. This places the using directives at whatever level the context had on
                // entry.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using System;");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using System.IO;");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using System.Linq;");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using Microsoft.AspNetCore.Builder;");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using Microsoft.AspNetCore.Hosting;");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using Microsoft.AspNetCore.Routing;");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using ProtoBuf.Grpc.Reflection;");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using ProtoBuf.Grpc.Server;");
                stringWriter.WriteLine();

                // The project name from the context roots both this using directive and the
                // namespace below. For example, a project named Shop gives Shop.GrpcService and
                // Shop.Utility.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using {copy.Project.ProjectName}.GrpcService;");
                stringWriter.WriteLine();

                // In interpolated strings the doubled brace {{ is emitted as a single {. The
                // plain, non-interpolated strings later in the method write their braces directly.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"namespace {copy.Project.ProjectName}.Utility {{");
                copy.IncreaseTab();

                #region /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The gRPC configuration.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </summary>");

                #endregion /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"public static class GrpcConfiguration {{");
                copy.IncreaseTab();

                stringWriter.WriteLine();

                #region /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// Maps gRPC service endpoints.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <param name=\"endpointRouteBuilder\">");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The endpoint router builder.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </param>");

                #endregion /// <summary>

                // The emitted method is an extension on IEndpointRouteBuilder, so generated
                // startup code can call it directly on the endpoint builder.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "public static void MapGrpServices( this IEndpointRouteBuilder endpointRouteBuilder ) {");
                copy.IncreaseTab();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var renravelGrpcService = typeof( IRenravelGrpcService );");
                // The generated query scans only the assemblies already loaded in the current
                // AppDomain when it runs. A service type in an assembly that has not been loaded
                // yet is not mapped.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var grpcServiceImplementations = AppDomain.CurrentDomain.GetAssemblies()");

                // The extra tab puts the chained LINQ calls one level deeper than the statement
                // they continue. The DecreaseTab that follows returns to the method-body level.
                copy.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + ".SelectMany( assembly => assembly.GetTypes() )");
                // Interfaces are left out so only implementing types reach MakeGenericMethod
                // below; IRenravelGrpcService itself passes IsAssignableFrom and would otherwise
                // be picked up.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + ".Where( type => renravelGrpcService.IsAssignableFrom( type ) && !type.IsInterface);");

                copy.DecreaseTab();
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var endpointRouteBuilderType = typeof( GrpcEndpointRouteBuilderExtensions );");
                // MapGrpcService is generic, so the generated code fetches it by name. It then
                // closes the method over each discovered type with MakeGenericMethod instead of
                // naming the types at compile time.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var method = endpointRouteBuilderType.GetMethod( \"MapGrpcService\" );");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "foreach ( var grpcServiceImplementation in grpcServiceImplementations ) {");
                copy.IncreaseTab();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var genericMethod = method.MakeGenericMethod( grpcServiceImplementation );");
                // Invoke returns object, so the result is cast to
                // GrpcServiceEndpointConventionBuilder before RequireCors can be applied.
                // MapGrpcService is static, so the first argument passed to Invoke is not used as
                // a target.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var grpcServiceEndpointConventionBuilder = (GrpcServiceEndpointConventionBuilder)genericMethod");

                copy.IncreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + ".Invoke( endpointRouteBuilderType, new object[] { endpointRouteBuilder } );");

                copy.DecreaseTab();
                // Every mapped service is tied to the CORS policy named AllowAll.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "grpcServiceEndpointConventionBuilder.RequireCors( \"AllowAll\" );");

                copy.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine();

                // The reflection service is mapped once, after the loop, rather than once per
                // service.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "endpointRouteBuilder.MapCodeFirstGrpcReflectionService();");

                copy.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "}");

                copy.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "}");

                copy.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "}");


                return stringWriter.ToString();
            }
        }
    }
}
