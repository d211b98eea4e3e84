/*
 * Generates the C# source text of a static class named JsonUriStringConverter for the current
 * project and writes it to a file under that project's RestServiceReference folder. OutputClass
 * builds the target path, asks GenerateSource for the text, and passes both to FileWriter.Write.
 * GenerateSource appends every line to one StringWriter and prefixes each line with spaces padded
 * to the context's CurrentIndentationAmount. The indentation changes are made on the object
 * returned by CreateCopy, not on the caller's context. In the emitted class, each typed Convert
 * overload turns its value into a string and forwards it, and the string overload percent-escapes
 * it with Uri.EscapeDataString.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;
using Irony.Ast;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass
{
   /// <summary>
   /// Has no state: both methods are static and work only from the SourceCodeContext they are
   /// given.
   /// </summary>
   public class JsonUriStringConverterWriter
   {
      /// <summary>
      /// Entry point for this writer. It needs a context whose OutputPath and Project.ProjectName
      /// are set, because both go into the file path and the generated namespace.
      /// </summary>
      public static void OutputClass( SourceCodeContext sourceCodeContext )
      {
         // The path is built with backslash separators. For example, OutputPath "out" and
         // ProjectName "Shop" give
         // "out\Library\Shop\RestServiceReference\JsonUriStringConverter.cs".
         var filePath = string.Format( "{0}\\Library\\{1}\\RestServiceReference\\JsonUriStringConverter.cs", sourceCodeContext.OutputPath,
                                       sourceCodeContext.Project.ProjectName );

         // The whole file text is built in memory first, so FileWriter.Write gets it in one call.
         var source = GenerateSource( sourceCodeContext );
         FileWriter.Write( filePath, source );
      }

      /// <summary>
      /// Returns the complete file text and does no file I/O itself. Indentation is tracked only
      /// through the copied context, and each IncreaseTab is matched by a DecreaseTab before the
      /// closing brace of its block is written.
      /// </summary>
      private static string GenerateSource( SourceCodeContext sourceCodeContext )
      {
         // StringWriter is used as a text buffer. Calls that pass format arguments go through
         // composite formatting, so a literal brace in those strings must be doubled. Calls with
         // only a string are written as they are.
         var sb = new StringWriter();
         // IncreaseTab and DecreaseTab are called only on this copy from here on, so the passed
         // sourceCodeContext's own indentation is not changed by these calls.
         var localSourceCodeContext = sourceCodeContext.CreateCopy();

         // The first lines start at whatever indentation the context already has, so the generated
         // file inherits the caller's base indentation.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
         // Conditional compilation directives are emitted into the generated file. It imports
         // Newtonsoft.Json when built for NET472 and System.Text.Json when built for NET5_0, and
         // imports neither when no matching symbol is defined. The leading spaces before each
         // directive are allowed by C#.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#if NET472" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using Newtonsoft.Json.Linq;" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Text.Json;" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "#endif" );
         // These two usings take the project name as a format argument. For a project "Shop" they
         // become "using Shop.Model;" and "using Shop.Utility;".
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", localSourceCodeContext.Project.ProjectName );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Utility;", localSourceCodeContext.Project.ProjectName );
         sb.WriteLine();
         // Because this call passes a format argument, the opening brace is written as "{{" to
         // produce a single "{" in the output.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", localSourceCodeContext.Project.ProjectName );
         // Members inside the namespace are indented one tab deeper. This tab is undone at the
         // DecreaseTab just before the namespace's closing brace at the end.
         localSourceCodeContext.IncreaseTab();

         // No format argument is passed here, so the single "{" is written literally. If an
         // argument is ever added to this call, the brace has to be doubled.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public class JsonUriStringConverter {" );
         localSourceCodeContext.IncreaseTab();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an int to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // The generated int overload has a one-line body. It sends the result of ConvertToString
         // on to another Convert overload, so escaping happens in one place.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( int value ) {" );
         localSourceCodeContext.IncreaseTab();
         // The body line is written after IncreaseTab and the closing brace after DecreaseTab,
         // which keeps the brace in the same column as the method signature.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.ConvertToString() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an decimal to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // Same shape as the int overload, but for Decimal.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( Decimal value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.ConvertToString() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts a Currency to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // Same delegation for Currency, without a serializer. The later overload that takes a
         // RestClient parameter serializes the value instead.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( Currency value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.ConvertToString() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an date time to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // The DateTime overload calls Format with "o" on the value and forwards the result. The
         // backslash-escaped quotes become ordinary quotes in the generated code.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( DateTime value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.Format( \"o\" ) );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an nullable Integer to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  </summary>" );
         // The nullable int overload returns null for a missing value instead of escaping
         // anything. Otherwise GetValueOrDefault unwraps it so the non-nullable int overload is
         // chosen. For example, 5 goes to Convert(5) and then on to the string overload, while
         // null comes straight back as null.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( int? value ) {" );
         localSourceCodeContext.IncreaseTab();
         // The braces of the generated if block are padded one tab deeper than the method body by
         // the IncreaseTab/DecreaseTab pair around the return line.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( value == null ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.GetValueOrDefault() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();


         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///   Converts an nullable Decimal to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  </summary>" );
         // Same null-then-unwrap pattern as int?, applied to Decimal?.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( Decimal? value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( value == null ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.GetValueOrDefault() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an nullable Currency to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // NullableCurrency has no emitted null check. Like Currency, its body forwards
         // ConvertToString to another Convert overload.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( NullableCurrency value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.ConvertToString() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();


         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an nullable Date to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // Same null-then-unwrap pattern for DateTime?. A value that is present goes to the
         // DateTime overload and so through Format with "o".
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( DateTime? value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "if ( value == null ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return null;" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.GetValueOrDefault() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an boolean to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // The bool overload forwards ConvertToString to another Convert overload in the same way
         // as the other typed overloads.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( bool value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( value.ConvertToString() );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Returns the string value" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // Every other generated overload ends here. Uri.EscapeDataString percent-encodes
         // characters that are not unreserved in a URI, so "a b&c" becomes "a%20b%26c". It throws
         // ArgumentNullException for a null string.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "public static string Convert( string value ) {" );
         localSourceCodeContext.IncreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Uri.EscapeDataString( value );" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();

         // The camel-cased project name is used as the prefix of the RestClient parameter names in
         // the three overloads below. The same value must be used in each signature and in its
         // body so the body refers to a parameter that exists.
         var jsonAccessor = localSourceCodeContext.Project.ProjectName.ToCamelCase();


         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts a Currency to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // Here {0} is the project name, which forms the client type (for example,
         // ShopRestClient), and {1} is the camel-cased parameter prefix. The trailing "{{"
         // produces the method's opening brace.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                       "public static string Convert( Currency value, {0}RestClient {1}RestClient ) {{",
                       localSourceCodeContext.Project.ProjectName, jsonAccessor );
         localSourceCodeContext.IncreaseTab();
         // The value is serialized through JsonUtility.SerializeObject with the client passed as
         // its first argument, and the JSON text is then escaped by the string overload. The {0}
         // here must match {1} in the signature above.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( JsonUtility.SerializeObject( {0}RestClient, value ) );",
                       jsonAccessor );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();


         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an nullable Currency to a string properly formatted for json" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // NullableCurrency gets its own client-taking overload, so a call with a client uses this
         // signature rather than the object overload below.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                       "public static string Convert( NullableCurrency value, {0}RestClient {1}RestClient ) {{",
                       localSourceCodeContext.Project.ProjectName, jsonAccessor );
         localSourceCodeContext.IncreaseTab();
         // Same serialize-then-escape body as the Currency version, with the parameter name built
         // from jsonAccessor.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( JsonUtility.SerializeObject( {0}RestClient, value ) );",
                       jsonAccessor );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         sb.WriteLine();


         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///  Converts an object to a string" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "///" );
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
         // This overload takes any object together with a client. The Currency and
         // NullableCurrency client overloads above are more specific, so calls with those types
         // use them instead.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) +
                       "public static string Convert( object value, {0}RestClient {1}RestClient ) {{",
                       localSourceCodeContext.Project.ProjectName, jsonAccessor );
         localSourceCodeContext.IncreaseTab();
         // The body is identical to the two overloads above: serialize with the client, then
         // escape.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "return Convert( JsonUtility.SerializeObject( {0}RestClient, value ) );",
                       jsonAccessor );
         localSourceCodeContext.DecreaseTab();
         // No blank line is written after the last method, so the class's closing brace directly
         // follows it.
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

         // DecreaseTab runs before each closing brace so that the brace lines up with the
         // declaration it closes. The class brace is written first, then the namespace brace.
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );
         localSourceCodeContext.DecreaseTab();
         sb.WriteLine( "".PadLeft( localSourceCodeContext.CurrentIndentationAmount ) + "}" );

         // The buffered text is returned as one string, and OutputClass writes it to disk.
         return sb.ToString();
      }
   }
}
