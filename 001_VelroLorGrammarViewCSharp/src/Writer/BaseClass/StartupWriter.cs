/*
 * Generates the text of an ASP.NET Core Startup class for a produced project and writes it to
 * Web\Startup.cs under the context's output path. OutputClass is the entry point: WriteCSharp asks
 * GenerateSource for the whole file as one string, then hands it to the shared file writer.
 * GenerateSource emits the file line by line into a StringWriter. Each line is prefixed with
 * spaces from the indentation counter of a context returned by CreateCopy, and IncreaseTab and
 * DecreaseTab move that counter around each nested block. Flags on the service context switch the
 * REST/Swagger and gRPC parts on or off. The build's debug flag adds a call that starts a debug
 * server.
 */
using System.Linq;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass
{
	public class StartupWriter
	{
		/// <summary>
		/// Public entry point; the only work is delegating to WriteCSharp, so callers never see the
		/// generated text, only the file it produces.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext )
		{
			WriteCSharp( sourceCodeContext );
		}

		/// <summary>
		/// Generates first and then writes, so nothing is written to disk if GenerateSource throws
		/// partway through.
		/// </summary>
		private static void WriteCSharp( SourceCodeContext sourceCodeContext )
		{
			// The separator is a literal backslash, so an OutputPath of C:\out gives
			// C:\out\Web\Startup.cs; the path is built from OutputPath as given, with no trimming
			// of a trailing separator.
			var outputPath = $@"{sourceCodeContext.OutputPath}\Web\Startup.cs";
			var output = GenerateSource( sourceCodeContext );

			Common.Utility.FileWriter.Write( outputPath, output );
		}

		/// <summary>
		/// Returns the full Startup.cs text as one string. The structure of the emitted
		/// ConfigureServices and Configure bodies is fixed, and only the project name, three
		/// context flags and the debug port and checksum vary between runs.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext )
		{
			// StringWriter.WriteLine appends Environment.NewLine, so the generated file's line
			// endings follow the machine that runs the generator.
			var source = new System.IO.StringWriter();
			// All IncreaseTab and DecreaseTab calls below go to scc, while the feature flags,
			// Build and Debug are read from sourceCodeContext; the project name is taken from
			// both.
			var scc = sourceCodeContext.CreateCopy();

			// "".PadLeft(n) yields n spaces, so a CurrentIndentationAmount of 0 gives no prefix
			// and 8 gives eight spaces; every emitted line uses this same prefix pattern.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using System;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using System.Linq;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using System.Text.Json;" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Builder;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Diagnostics;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Hosting;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Http;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Http.Features;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.Extensions.Configuration;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.Extensions.DependencyInjection;" );

			// The OpenApi models namespace is only needed by the Swagger registration and the
			// UseSwagger server filter, which are emitted under this same flag.
			if( sourceCodeContext.ServiceContext.RequiresRestExposureSupport )
			{
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using Microsoft.OpenApi.Models;" );
			}

			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );

			// The ProtoBuf.Grpc.Server import goes with the AddCodeFirstGrpc and
			// AddCodeFirstGrpcReflection calls, which are emitted under the same gRPC flag.
			if( sourceCodeContext.ServiceContext.RequiresGrpcExposureSupport )
			{
				source.WriteLine();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "using ProtoBuf.Grpc.Server;" );
			}

			source.WriteLine();
			// The project name is inserted verbatim into namespaces, so it must be a valid C#
			// namespace; a name of Shop yields using Shop.View.Utility; and using Shop.Utility;.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"using {scc.Project.ProjectName}.View.Utility;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"using {scc.Project.ProjectName}.Utility;" );
			source.WriteLine();
			// The doubled brace is an escaped literal in an interpolated string, so a project
			// named Shop produces the line namespace Shop {.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"namespace {scc.Project.ProjectName} {{" );
			scc.IncreaseTab();
			source.WriteLine();

			// From here the indentation counter is raised once for the namespace and again for the
			// class before members are written.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public class Startup {" );
			scc.IncreaseTab();

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public IConfiguration Configuration { get; }" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public Startup( IConfiguration configuration ) {" );
			scc.IncreaseTab();

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"Configuration = configuration;" );

			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine();
			source.WriteLine();

			// The quoted comment text is copied into the generated file; it is emitted output, not
			// a note about this generator.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// This method gets called by the runtime. Use this method to add services to the container." );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public void ConfigureServices( IServiceCollection services ) {" );
			scc.IncreaseTab();

			// For gRPC the emitted code registers code-first gRPC with optimal response
			// compression and reflection. It also adds a named AllowAll CORS policy that exposes
			// the Grpc-Status, Grpc-Message, Grpc-Encoding and Grpc-Accept-Encoding headers to
			// browser clients.
			if( sourceCodeContext.ServiceContext.RequiresGrpcExposureSupport )
			{
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// gRPC service setup" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddCodeFirstGrpc( config => {" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "config.ResponseCompressionLevel = System.IO.Compression.CompressionLevel.Optimal;" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "} );" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddCodeFirstGrpcReflection();" );
				source.WriteLine();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddCors( o => o.AddPolicy( \"AllowAll\", builder => {" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "builder.AllowAnyOrigin()" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + ".AllowAnyMethod()" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + ".AllowAnyHeader()" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + ".WithExposedHeaders( \"Grpc-Status\", \"Grpc-Message\", \"Grpc-Encoding\", \"Grpc-Accept-Encoding\" );" );
				scc.DecreaseTab();
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "} ) );" );
				source.WriteLine();
			}

			// Session, MVC with views and controllers are registered whatever the flags are, so
			// every generated project gets them.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddSession();" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddControllersWithViews()" );
			scc.IncreaseTab();
			// Setting PropertyNamingPolicy to null makes System.Text.Json keep property names as
			// declared instead of camel-casing them in JSON responses.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + ".AddJsonOptions( options => options.JsonSerializerOptions.PropertyNamingPolicy = null );" );
			scc.DecreaseTab();
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddControllers();" );
			source.WriteLine();

			// The Swagger document's title, version, description, contact and license are read at
			// run time through AppSettings.Instance.GetSwaggerInfo, so they come from the
			// generated app's settings, not from this generator.
			if( sourceCodeContext.ServiceContext.RequiresRestExposureSupport )
			{
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Register Swagger generator" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddSwaggerGen( swagger => {" );
				scc.IncreaseTab();
				// The document name is the project name plus API, for example ShopAPI; it must
				// equal the path segment in the SwaggerEndpoint URL emitted for the UI, or the UI
				// will not find the JSON.
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"swagger.SwaggerDoc( \"{scc.Project.ProjectName}API\"," );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "new OpenApiInfo {" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Title = AppSettings.Instance.GetSwaggerInfo( \"InfoTitle\" )," );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Version = AppSettings.Instance.GetSwaggerInfo( \"InfoVersion\" )," );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Description = AppSettings.Instance.GetSwaggerInfo( \"InfoDescription\" )," );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Contact = new OpenApiContact {" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Name = AppSettings.Instance.GetSwaggerInfo( \"InfoContactName\" )," );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Email = AppSettings.Instance.GetSwaggerInfo( \"InfoContactEmail\" )" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}," );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "License = new OpenApiLicense {" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Name = AppSettings.Instance.GetSwaggerInfo( \"InfoLicenseName\" )," );
				// In the generated app a missing or malformed InfoLicenseUrl setting makes the Uri
				// constructor throw while the Swagger options are built.
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "Url = new Uri( AppSettings.Instance.GetSwaggerInfo( \"InfoLicenseUrl\" ) )" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "} );" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "swagger.EnableAnnotations();" );
				// Using the full type name as the schema id keeps two types that share a short
				// name in different namespaces from clashing in the Swagger schema.
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "swagger.CustomSchemaIds( ( type ) => type.FullName );" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "} );" );
				source.WriteLine();
			}

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddHttpContextAccessor();" );
			source.WriteLine();

			// The generated app reads both limits as strings and only applies them when both are
			// non-null; if either is missing, the server and form defaults stay in force.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var maxRequestBodySize = AppSettings.Instance.GetSettingString( \"MaxRequestBodySize\" );" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var multipartBodyLengthLimit = AppSettings.Instance.GetSettingString( \"MultipartBodyLengthLimit\" );" );
			source.WriteLine();

			// The values are parsed with long.Parse inside the options callbacks, so a non-numeric
			// setting surfaces as an exception when IIS server or form options are first built.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if( maxRequestBodySize != null && multipartBodyLengthLimit != null ) {" );
			scc.IncreaseTab();

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.Configure<IISServerOptions>( options => {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "options.MaxRequestBodySize = long.Parse( maxRequestBodySize );" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "});" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.Configure<FormOptions>( formOption => {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "formOption.MultipartBodyLengthLimit = long.Parse( multipartBodyLengthLimit ); // <-- !!! long.MaxValue" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "});" );

			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine();

			// The default CORS policy is added only when the settings list at least one origin,
			// and it allows any header and method for those origins alone; with no origins,
			// app.UseCors finds no default policy from this branch.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var corsOrigins = AppSettings.Instance.GetCorsOrigins();" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if ( corsOrigins.Any() ) {" );
			scc.IncreaseTab();

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "services.AddCors( options => {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "options.AddDefaultPolicy( builder => {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "builder.WithOrigins( corsOrigins.ToArray() )" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + ".AllowAnyHeader()" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + ".AllowAnyMethod();" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "});" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "});" );
			scc.DecreaseTab();

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine();

			// Configure is emitted in pipeline order; the exception handler comes first so it
			// wraps every later middleware.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// This method gets called by the runtime. Use this method to configure the HTTP request pipeline." );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "public void Configure( IApplicationBuilder app, IWebHostEnvironment env ) {" );
			scc.IncreaseTab();

			// The emitted handler always sets a JSON content type and logs the exception before
			// choosing a status, so every exception is logged whichever branch answers.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseExceptionHandler( errorApp => {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "errorApp.Run( async context => {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "context.Response.ContentType = \"application/json\";" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var exceptionHandlerPathFeature = context.Features.Get<IExceptionHandlerPathFeature>();" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "ALDENORLogger.LogException( exceptionHandlerPathFeature.Error );" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Session Token Exception" );
			// Each branch picks a status code and serializes an ErrorDisplay built from the
			// exception's Display text, a Yes or No flag and the exception. Identity token errors
			// get 498, authorization errors 401, concurrency errors 409 and anything else 500 with
			// the text Error.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if ( exceptionHandlerPathFeature.Error is IdentityTokenException identityTokenException ) {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "context.Response.StatusCode = 498;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var errorDisplay = new ErrorDisplay( identityTokenException.Display, \"No\", identityTokenException );" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "await context.Response.WriteAsync( JsonSerializer.Serialize(errorDisplay) );" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Authorization Exception" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "else if ( exceptionHandlerPathFeature.Error is AuthorizationException authorizationException ) {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "context.Response.StatusCode = 401;" );
			// Only the ViewLoad type passes Yes; for an AuthorizationException whose Type is
			// neither ViewLoad nor ViewBehavior, the emitted code sets 401 and writes no body.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "if ( authorizationException.Type == AuthorizationExceptionType.ViewLoad ) {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var errorDisplay = new ErrorDisplay( authorizationException.Display, \"Yes\", authorizationException );" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "await context.Response.WriteAsync( JsonSerializer.Serialize( errorDisplay ) );" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "else if ( authorizationException.Type == AuthorizationExceptionType.ViewBehavior ) {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var errorDisplay = new ErrorDisplay( authorizationException.Display, \"No\", authorizationException );" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "await context.Response.WriteAsync( JsonSerializer.Serialize( errorDisplay ) );" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Concurrency Exception" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "else if ( exceptionHandlerPathFeature.Error is ConcurrencyException concurrencyException ) {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "context.Response.StatusCode = 409;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var errorDisplay = new ErrorDisplay( concurrencyException.Display, \"No\", concurrencyException );" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "await context.Response.WriteAsync( JsonSerializer.Serialize( errorDisplay ) );" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Default Exception" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "else {" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "context.Response.StatusCode = 500;" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "var errorDisplay = new ErrorDisplay( \"Error\", \"No\", exceptionHandlerPathFeature.Error );" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "await context.Response.WriteAsync( JsonSerializer.Serialize( errorDisplay ) );" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "});" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "});" );
			source.WriteLine();

			// REST adds the Swagger JSON endpoint and the UI; the PreSerializeFilters callback
			// sets the document's server URL from the incoming request's scheme and host, so the
			// spec points at whatever address it was fetched from.
			if( sourceCodeContext.ServiceContext.RequiresRestExposureSupport )
			{
				source.WriteLine();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Enable middleware to serve generated Swagger as a JSON endpoint" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseSwagger( swagger => {" );
				scc.IncreaseTab();
				// This string is not interpolated here, so the dollar sign and the braces around
				// httpReq.Scheme and httpReq.Host.Value reach the generated file as an
				// interpolated string evaluated per request.
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "swagger.PreSerializeFilters.Add( ( swagger, httpReq ) => { swagger.Servers = new List<OpenApiServer> { new OpenApiServer { Url = $\"{httpReq.Scheme}://{httpReq.Host.Value}\" } }; } );" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "} );" );
				source.WriteLine();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Enable middleware to server swagger-ui specifying the Swagger JSON endpoint" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseSwaggerUI(" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "swaggerUi => {" );
				scc.IncreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"swaggerUi.SwaggerEndpoint( \"/swagger/{sourceCodeContext.Project.ProjectName}API/swagger.json\", \"{sourceCodeContext.Project.ProjectName} API\" );" );
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "swaggerUi.RoutePrefix = \"rest/api-docs\";" );
				scc.DecreaseTab();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "} );" );
				scc.DecreaseTab();
				source.WriteLine();
			}

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// The default HSTS value is 30 days. You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts." );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseHsts();" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseHttpsRedirection();" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseStaticFiles();" );
			// UseRouting must precede UseCors, UseAuthorization, the custom middleware and
			// UseEndpoints, since those rely on the endpoint that routing selects; the emitted
			// calls keep that order.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseRouting();" );

			// gRPC-Web is enabled by default for all gRPC services and sits between routing and
			// endpoints, so browser clients can call them alongside the CORS policy registered for
			// gRPC.
			if( sourceCodeContext.ServiceContext.RequiresGrpcExposureSupport )
			{
				source.WriteLine();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseGrpcWeb( new GrpcWebOptions { DefaultEnabled = true } );" );
			}

			// UseCors with no policy name applies the default policy registered from the
			// configured origins.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseCors();" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseSession();" );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseAuthorization();" );
			source.WriteLine();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "// Custom Middleware needs to be declared before UseEndpoints." );
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseMiddleware<RenravelRequestMiddleware>();" );
			source.WriteLine();

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "app.UseEndpoints( endpoints => {" );
			scc.IncreaseTab();

			// The gRPC endpoint mapping is written before the default controller route, inside the
			// same UseEndpoints callback.
			if( sourceCodeContext.ServiceContext.RequiresGrpcExposureSupport )
			{
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "endpoints.MapGrpServices();" );
			}

			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "endpoints.MapControllerRoute(" );
			scc.IncreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "name: \"default\"," );
			// This is a plain string, so the route braces are emitted literally, giving the
			// conventional controller, action and optional id pattern with Home and Index as
			// defaults.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "pattern: \"{controller=Home}/{action=Index}/{id?}\");" );
			scc.DecreaseTab();

			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + " });" );
			source.WriteLine();
			// GetRequiredService throws if IHttpContextAccessor is not registered, which is why
			// AddHttpContextAccessor is always emitted in ConfigureServices; ContextHelper
			// receives the accessor once, at startup.
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "ContextHelper.Configure( app.ApplicationServices.GetRequiredService<IHttpContextAccessor>() );" );

			// For debug builds the port number is inserted unquoted as a numeric literal and the
			// checksum as a quoted string, both taken from the Debug section of the context.
			if( sourceCodeContext.Build.DebugBuild )
			{
				source.WriteLine();
				source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + $"Debugging.DebugWorker.InitializeServer( {sourceCodeContext.Debug.RenravelPortNumber}, \"{sourceCodeContext.Debug.RenravelRuntimeChecksum}\" );" );
			}

			// The last three DecreaseTab and closing-brace pairs close Configure, the Startup
			// class and the namespace, in that order.
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );
			scc.DecreaseTab();
			source.WriteLine( "".PadLeft( scc.CurrentIndentationAmount ) + "}" );

			// Only the accumulated text is returned; writing it to disk is left to WriteCSharp.
			return source.ToString();
		}
	}
}
