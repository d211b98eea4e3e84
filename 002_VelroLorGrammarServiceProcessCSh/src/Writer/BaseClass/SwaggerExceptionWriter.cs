/*
 * Writes a fixed C# source file that defines SwaggerException in the project's CustomException
 * namespace. OutputClass builds the target path under the output path, asks GenerateSource for the
 * text, and hands both to FileWriter.Write. GenerateSource appends every line to a StringWriter
 * and prefixes it with spaces equal to CurrentIndentationAmount on the object returned by
 * CreateCopy. It raises or lowers that indentation around each brace level. Only that object's
 * IncreaseTab and DecreaseTab are called; the passed context is never changed.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.ServiceProcess.CSharp.Writer.BaseClass {
  /// <summary>
  /// All members are static, and OutputClass is the only public entry point.
  /// </summary>
  public class SwaggerExceptionWriter {
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {

    // Separators are literal backslashes: output path out and project Shop give
    // out\Library\Shop\CustomException\SwaggerException.cs.
    string outputFile = string.Format( "{0}\\Library\\{1}\\CustomException\\SwaggerException.cs"
      , sourceCodeContext.OutputPath
      , sourceCodeContext.Project.ProjectName );

      var source = GenerateSource( sourceCodeContext );

      // Generation finishes before this call, so FileWriter receives the complete text in one
      // call.
      FileWriter.Write( outputFile, source );
    }

    /// <summary>
    /// Returns the whole SwaggerException source as one string. Only the starting indentation and
    /// the project name vary it.
    /// </summary>
    static string GenerateSource( SourceCodeContext sourceCodeContext ) {

      var stringWriter = new System.IO.StringWriter();
      var context      = sourceCodeContext.CreateCopy();

      // These two imports cover ApplicationException, Exception, Dictionary and IEnumerable as
      // used in the generated class.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
      stringWriter.WriteLine();
      // Doubled braces emit a literal "{"; with project Shop this line reads "namespace
      // Shop.CustomException {".
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.CustomException {{", sourceCodeContext.Project.ProjectName  );
      // Each IncreaseTab follows an opening brace and is matched by a DecreaseTab before that
      // brace closes, so the nesting stays balanced.
      context.IncreaseTab();
      // Deriving from ApplicationException gives the generated exception its Message and
      // InnerException from the base class.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class SwaggerException : ApplicationException {" );
      context.IncreaseTab();
      // Each member gets a summary block with blank padding lines; its text is fixed.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Http Status Code" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      // Private setters mean only the generated constructor assigns the properties.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string StatusCode { get; private set; }" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Response string" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string Response { get; private set; }" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Response Headers" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      // Maps each response header name to all of its values.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public Dictionary<string, IEnumerable<string>> Headers { get; private set; }" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Contructor" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      // Forwards message and innerException to the base constructor and stores the other three
      // arguments in the properties.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public SwaggerException( string message, string statusCode, string response, Dictionary<string, IEnumerable<string>> headers, Exception innerException ) : base( message, innerException ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "StatusCode = statusCode;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Response = response;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Headers = headers;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// ToString" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override string ToString() {" );
      context.IncreaseTab();
      // Escaped quotes and \\n emit a string literal. At run time ToString gives "HTTP Response:",
      // a blank line, the response, a blank line, then the base exception text.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return string.Format( \"HTTP Response: \\n\\n{0}\\n\\n{1}\", Response, base.ToString() );" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      // Closes the class and then the namespace, returning indentation to its starting level.
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

      // Each WriteLine ends with the StringWriter's NewLine, which is Environment.NewLine by
      // default.
      return stringWriter.ToString();
    }
  }
}
