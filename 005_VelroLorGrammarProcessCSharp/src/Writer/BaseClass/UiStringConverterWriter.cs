/*
 * Generates the source text of a static C# helper class named UiStringConverter for the project in
 * the given context and writes it to that project's Library Utility folder. OutputClass builds the
 * target path and passes the text from GenerateSource to FileWriter.Write. GenerateSource writes
 * the file line by line into a StringWriter. It prefixes each line with spaces equal to the copied
 * context's current indentation amount, and raises or lowers that amount as it opens and closes
 * the namespace, the class, each method and one nested if block. The generated class turns
 * numbers, currency, dates, nullable wrappers, strings, enumeration entities and secured text into
 * strings, and exposes encryption and identity-token helpers that forward to Encryption.
 */
using System;
using System.IO;
using Irony;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass{
    /// <summary>
    /// Holds no state of its own; both methods are static, and OutputClass is the only one callable
    /// from outside the class.
    /// </summary>
    public class UiStringConverterWriter{
        /// <summary>
        /// Builds the output path with backslash separators, so OutputPath "out" and ProjectName
        /// "Shop" give out\Library\Shop\Utility\UiStringConverter.cs; the whole text is generated
        /// in memory before anything is written.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ){
            String path = String.Format( "{0}\\Library\\{1}\\Utility\\UiStringConverter.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
            // If GenerateSource throws, FileWriter.Write is never reached, so nothing is written
            // for this call.
            String source = GenerateSource( sourceCodeContext );
            
            FileWriter.Write( path, source );
        }

        /// <summary>
        /// Returns the complete text of UiStringConverter.cs as one string and writes nothing to
        /// disk itself. Every emitted line starts with "".PadLeft(n), which is n spaces, so an
        /// indentation amount of 8 puts eight spaces before the text.
        /// </summary>
        private static String GenerateSource( SourceCodeContext sourceCodeContext ){
            StringWriter output = new StringWriter();
            
            // All indentation changes below are made on the copy returned by CreateCopy rather
            // than on the passed-in context, and the copy starts at whatever indentation the
            // caller had.
            SourceCodeContext child = sourceCodeContext.CreateCopy();
            
            // The imports are written at the starting indentation; System.Web is needed for
            // HttpUtility.HtmlEncode in the generated string overload, and the other imports
            // supply names the generated methods refer to.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "using System;" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "using System.Web;" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            // With an argument, this WriteLine overload treats the text as a format string, so {0}
            // becomes the project name, e.g. "using Shop.Model;".
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "using {0}.Model;", child.Project.ProjectName );
            output.WriteLine();
            
            // Because this line goes through the format overload, the brace is doubled as {{ to
            // come out as a single {; lines written without arguments, such as the class header
            // below, keep single braces. Any line that later gets an argument must have its
            // literal braces doubled, or String.Format throws a FormatException.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "namespace {0}.Utility {{", child.Project.ProjectName );
            // The namespace and class levels opened here and below are closed only at the end, so
            // every method body sits two levels deeper than the usings, plus one for the body
            // itself.
            child.IncreaseTab();
            
            // The generated type is a static class, so every member emitted into it is declared
            // static as well.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static class UiStringConverter {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an int to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( int value ) {" );
            // Each method follows the same pattern: raise the indent after the signature, write
            // the body, lower it before the closing brace, then a blank line; an unmatched pair
            // would shift every later line.
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString();" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an decimal to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            // The Decimal and Currency overloads differ only in parameter type; the generated
            // value.ConvertToString() binds to whichever ConvertToString matches each type when
            // the generated code compiles.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( Decimal value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString();" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts a Currency to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( Currency value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString();" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an date time to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( DateTime value ) {" );
            child.IncreaseTab();

            // The escaped quotes produce the literal "JsonDate" in the generated code; DateTime
            // values go through this Format call instead of ConvertToString as the numeric
            // overloads do.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.Format( \"JsonDate\" );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an nullable Integer to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            // Only the NullableDate overload below emits an explicit null guard; this overload and
            // the next two hand the wrapper directly to ConvertToString.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( NullableInteger value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString();" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an nullable Decimal to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( NullableDecimal value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString();" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an nullable Currency to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( NullableCurrency value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString();" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts an nullable Date to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( NullableDate value ) {" );
            child.IncreaseTab();

            // The emitted guard returns null when either the wrapper or its RawDate is null; the
            // || short-circuits, so a null value never reaches value.RawDate, and a null RawDate
            // never reaches the Format call on the next emitted line.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "if ( value == null || value.RawDate == null ) {" );
            // The if body gets its own raise and lower, so after the guard's closing brace the
            // indentation is back at the method-body level.
            child.IncreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return null;" );
            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.RawDate.Format( \"JsonDate\" );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Returns the string value" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( string value ) {" );
            child.IncreaseTab();

            // In the generated class, string input comes back HTML-encoded by
            // HttpUtility.HtmlEncode, so characters such as < and & are returned as entities.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return HttpUtility.HtmlEncode( value );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// Converts an Enumeration entity into a string with the given property name" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( EnumerationEntity value, string displayProperty ) {" );
            child.IncreaseTab();

            // displayProperty is passed straight through to ConvertToString; this is the only
            // Convert overload that takes two parameters.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return value.ConvertToString( displayProperty );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            // From here on, the blank line is written before each summary instead of after the
            // closing brace. As a result, the last method's closing brace is followed directly by
            // the class's closing brace with no blank line between them.
            output.WriteLine();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// Encrypts an object based on its ID before sending down to the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Encrypt( object objectToEncrypt ) {" );
            child.IncreaseTab();

            // Encrypt and the three CreateIdentityToken overloads only forward to Encryption.
            // Which EncodeIdentity overload each call binds to is decided when the generated code
            // compiles, from the argument type BaseEntity, string or int?.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return Encryption.EncryptModel( objectToEncrypt );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            output.WriteLine();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// Creates the identity token for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string CreateIdentityToken( BaseEntity baseEntity ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return Encryption.EncodeIdentity( baseEntity );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            output.WriteLine();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// Creates the identity token for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string CreateIdentityToken( string value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return Encryption.EncodeIdentity( value );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            output.WriteLine();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// Creates the identity token for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string CreateIdentityToken( int? value ) {" );
            child.IncreaseTab();

            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return Encryption.EncodeIdentity( value );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            output.WriteLine();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///  Converts a SecuredText to a string properly formatted for the user interface" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "/// </summary>" );
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "public static string Convert( SecuredText value ) {" );
            child.IncreaseTab();

            // The generated body converts the SecuredText first and then calls Convert again on
            // the result. If ConvertToString returns a string, overload resolution picks the
            // string overload, so the text is HTML-encoded as well.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "return Convert( value.ConvertToString() );" );

            child.DecreaseTab();
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            //END CLASS
            child.DecreaseTab();
            // The DecreaseTab just before this undoes the class-level raise, so this brace lines
            // up with the class header.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            //END NAMESPACE
            child.DecreaseTab();
            // This final lowering undoes the namespace-level raise, bringing the copy back to the
            // indentation it started with, the level of the using lines.
            output.WriteLine( "".PadLeft( child.CurrentIndentationAmount ) + "}" );

            // ToString returns all text written to the StringWriter, with the writer's newline,
            // Environment.NewLine by default, ending each line.
            return output.ToString();
        }
    }
}
