/*
 * Generates the source of an ASP.NET Core API controller for the target project and writes it to
 * Web\Controllers under the output directory. The emitted controller is routed at "rest/DMU" and
 * has three actions: GET "Script", GET "Table" and POST "View". Each action creates a new
 * DataMaintenanceUtility, calls one of its methods, and rethrows any failure as an
 * ApplicationException that keeps the original as its inner exception. A small result class
 * follows the controller in the same namespace. Indentation is tracked on a copy of the context,
 * as in ChoiceOptionHelper.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Common.CodeContext;
	using Common.Utility;
	public class DataMaintenanceControllerWriter {
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// Unlike the ChoiceHelper path, this path has no project-name folder. For example,
			// OutputPath "out" gives "out\Web\Controllers\DataMaintenanceController.cs".
			var outputFilePath = string.Format( "{0}\\Web\\Controllers\\DataMaintenanceController.cs", sourceCodeContext.OutputPath );
			var sourceCode = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFilePath, sourceCode );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {

			var stringWriter = new StringWriter();
			// Copying the context keeps this method's IncreaseTab and DecreaseTab calls from
			// changing the indentation of the context passed in.
			var context = sourceCodeContext.CreateCopy();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Microsoft.AspNetCore.Mvc;" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			stringWriter.WriteLine();
			// This emits a using directive for the project's Utility namespace, the same
			// "{0}.Utility" namespace that ChoiceOptionHelper places ChoiceHelper in.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Utility;", context.Project.ProjectName );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Swashbuckle.AspNetCore.Annotations;" );
			stringWriter.WriteLine();
			// The "{{" is escaped because this call uses the format overload with the project name
			// as "{0}".
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.Controllers {{", context.Project.ProjectName );
			context.IncreaseTab();
			// Quotes inside the emitted attributes are escaped as \" so that they appear literally
			// in the generated file.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[Produces(\"application/json\")]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[Route(\"rest/DMU\")]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[ApiController]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class DataMaintenanceController : ControllerBase {" );
			context.IncreaseTab();
			stringWriter.WriteLine();
			// Each action block has the same layout: route and response attributes, then an
			// ApiExplorerSettings attribute with IgnoreApi = true that keeps the action out of API
			// explorer output such as Swagger. Next come the signature and a try/catch around one
			// DataMaintenanceUtility call.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[HttpGet( \"Script\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 200, \"Successful request\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 400, \"Bad request\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 500, \"System error\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[ApiExplorerSettings(IgnoreApi = true)]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string GetSchemaScript() {" );
			context.IncreaseTab();
			// Indentation rises once after the signature and once after "try {". It drops back
			// before the try's closing brace, so "catch" is emitted at the same level as "try".
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var dataMaintenanceUtility = new DataMaintenanceUtility();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return dataMaintenanceUtility.GetSchemaScript();" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			context.IncreaseTab();
			// The emitted catch passes the caught exception as the inner exception, so the
			// original error and stack trace stay available to whoever handles the
			// ApplicationException.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing DataMaintenanceUtility GetSchemaScript API\", exception );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[HttpGet( \"Table\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 200, \"Successful request\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 400, \"Bad request\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 500, \"System error\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[ApiExplorerSettings(IgnoreApi = true)]" );
			// The table names are returned wrapped in GetTableNamesResult rather than as a bare
			// list, so the JSON response is an object with a TableNames property.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public GetTableNamesResult GetTableNames() {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var dataMaintenanceUtility = new DataMaintenanceUtility();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return new GetTableNamesResult { TableNames = dataMaintenanceUtility.GetTableNames() };" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing DataMaintenanceUtility GetTableNames API\", exception );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[HttpPost( \"View\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 200, \"Successful request\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 400, \"Bad request\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[SwaggerResponse( 500, \"System error\" )]" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[ApiExplorerSettings(IgnoreApi = true)]" );
			// The emitted action returns void, so a successful POST carries no response body.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void PreloadViews() {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var dataMaintenanceUtility = new DataMaintenanceUtility();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "dataMaintenanceUtility.PreloadViews();" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error executing DataMaintenanceUtility PreloadViews API\", exception );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// This DecreaseTab closes the controller class level. GetTableNamesResult is therefore
			// emitted beside the controller in the namespace, not nested inside it.
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class GetTableNamesResult {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public List<string> TableNames { get; set; }" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// Brings indentation back to the starting amount, so the namespace's closing brace
			// lines up with its opening line.
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			return stringWriter.ToString();
		}
	}
}
