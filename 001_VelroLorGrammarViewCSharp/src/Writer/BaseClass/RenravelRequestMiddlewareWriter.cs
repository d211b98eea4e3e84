/*
 * Generates a RenravelRequestMiddleware class and writes it to
 * Web\Utility\RenravelRequestMiddleware.cs under the context's output path. OutputClass builds the
 * path, GenerateSource builds the text and FileWriter saves it. The emitted middleware stores the
 * next RequestDelegate. On each request it allows repository queries and then passes the request
 * on. For a debug build, GenerateSource also emits code that wraps non-content requests in a debug
 * scope keyed by a new GUID; otherwise those lines are left out of the generated file entirely.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    using System.IO;
    using Common.CodeContext;
    using Common.Utility;

    /// <summary>
    /// Writes the RenravelRequestMiddleware.cs helper into the generated web project's Web\Utility
    /// folder.
    /// </summary>
    public class RenravelRequestMiddlewareWriter {
        /// <summary>
        /// As in GrpcConfigurationWriter.OutputClass, the location is built with backslashes. For
        /// example, an OutputPath of Out gives Out\Web\Utility\RenravelRequestMiddleware.cs.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext) {
            var outputLocation = $"{sourceCodeContext.OutputPath}\\Web\\Utility\\RenravelRequestMiddleware.cs";
            var source = GenerateSource(sourceCodeContext);

            FileWriter.Write(outputLocation, source);
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext) {
            using(var stringWriter = new StringWriter()) {
                // All tab changes act on this copy, so the caller's indentation is unchanged.
                // Inside each DebugBuild branch the IncreaseTab and DecreaseTab calls are
                // balanced, so the closing braces land at the same level whichever branch is
                // taken.
                var copy = sourceCodeContext.CreateCopy();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "using System;");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "using System.Threading.Tasks;");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using VelroLor.Core.Repository;");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"using Microsoft.AspNetCore.Http;");
                stringWriter.WriteLine();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"namespace {copy.Project.ProjectName}.Utility {{");
                copy.IncreaseTab();
                
                // An alias declared inside the namespace body takes precedence over namespaces
                // imported by the outer using directives. As a result, Task in the generated code
                // binds to System.Threading.Tasks.Task even if an imported namespace defines its
                // own Task.
                stringWriter.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + $"using Task = System.Threading.Tasks.Task;");
                stringWriter.WriteLine();

                #region /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The renravel request middleware.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </summary>");

                #endregion /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"public class RenravelRequestMiddleware {{");
                copy.IncreaseTab();

                #region ///<summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///The _next.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </summary>");

                #endregion ///<summary>

                // _next holds the rest of the pipeline. ASP.NET Core supplies it through the
                // constructor, and Invoke awaits it.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"private readonly RequestDelegate _next;");
                stringWriter.WriteLine();

                #region /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// Initializes a new instance of the <see cref=\"RenravelRequestMiddleware\"/> class.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <param name=\"next\">");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The next.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </param>");

                #endregion /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"public RenravelRequestMiddleware( RequestDelegate next ) {{");
                copy.IncreaseTab();

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"_next = next;");

                copy.DecreaseTab();
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"}}");
                stringWriter.WriteLine();

                #region /// <summary>

                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The invoke.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </summary>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <param name=\"context\">");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The context.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </param>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// <returns>");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// The <see cref=\"Task\"/>.");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"///  ");
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"/// </returns>");

                #endregion /// <summary>

                // ASP.NET Core finds convention-based middleware by a public Invoke method that
                // takes an HttpContext and returns a Task, which is the signature emitted here.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"public async Task Invoke( HttpContext context ) {{");
                // The queries-allowed call is the first statement in the body for both build
                // kinds. It therefore runs before any debug setup and before the rest of the
                // pipeline.
                copy.IncreaseTab();

                // Set all queries to allowed.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + $"RepositoryStatus.SetToQueriesAllowed();");

                // isContentRequest is declared in this block and read again in the block after
                // _next. Both blocks are guarded by the same DebugBuild flag, so the generated
                // file contains both or neither and never reads the variable without declaring it.
                if( copy.Build.DebugBuild ) {
                    stringWriter.WriteLine();
                    // The check is a case-insensitive substring test on the whole path. For
                    // example, /api/Content/logo.png and /contents both count as content requests
                    // and skip the debug scope, while /api/orders does not.
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var isContentRequest = context.Request.Path.ToString().Contains( \"content\", StringComparison.OrdinalIgnoreCase );");
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "if ( !isContentRequest ) {");
                    copy.IncreaseTab();
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "var debugRequestId = Guid.NewGuid().ToString();");
                    // The id is stored in a request header as well as the local variable. In the
                    // generated code, debugRequestId is scoped to this if block, and the closing
                    // call after _next reads the id back from the header.
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "context.Request.Headers[\"$$DebugRequestId$$\"] = debugRequestId;");
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "Debugging.DebugWorker.Current.BeginDebugScope( debugRequestId );");
                    copy.DecreaseTab();
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "}");
                }

                stringWriter.WriteLine();

                // Awaiting _next runs the rest of the pipeline. Code emitted before this line runs
                // on the way in, and code emitted after it runs once the downstream middleware has
                // completed.
                stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "await _next(context);");

                if( copy.Build.DebugBuild ) {
                    stringWriter.WriteLine();

                    // The isContentRequest value computed before _next decides whether a scope is
                    // ended, so only requests that opened a scope close one.
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "if ( !isContentRequest ) {");
                    copy.IncreaseTab();
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "Debugging.DebugWorker.Current.EndDebugScope( context.Request.Headers[\"$$DebugRequestId$$\"] );");
                    copy.DecreaseTab();
                    stringWriter.WriteLine("".PadLeft(copy.CurrentIndentationAmount) + "}");
                }

                // These three DecreaseTab and brace pairs close Invoke, the class and the
                // namespace, in that order.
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
