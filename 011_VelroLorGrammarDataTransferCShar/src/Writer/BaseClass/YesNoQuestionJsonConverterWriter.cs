/*
 * Generates the C# source of a JSON converter class for the YesNoQuestion type and saves it under
 * the project's RestServiceReference folder. OutputClass fixes the target path and passes the text
 * produced by GenerateSource to FileWriter.Write. GenerateSource builds the file line by line in a
 * StringWriter. It prefixes each line with spaces from an indentation counter, which it raises
 * after every opening brace and lowers before the matching closing brace. The generated class
 * holds two implementations behind preprocessor directives, a Newtonsoft.Json one for NET472 and a
 * System.Text.Json one for NET5_0, and both map YesNoQuestion to a JSON boolean.
 */
using System.IO;
using static VelroLor.Grammar.Common.Utility.FileWriter;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass {

    /// <summary>
    /// Holds no fields and has only static members, so each call builds the whole file from the
    /// context passed in.
    /// </summary>
    public class YesNoQuestionJsonConverterWriter {

        /// <summary>
        /// Generation happens fully in memory first, so FileWriter.Write receives the finished text
        /// in a single call.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path is assembled with literal backslashes; for OutputPath C:\gen and
            // ProjectName Demo it becomes
            // C:\gen\Library\Demo\RestServiceReference\YesNoQuestionJsonConverter.cs.
            var path = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\RestServiceReference\\YesNoQuestionJsonConverter.cs";
            // The source is built before the write, so an exception during generation stops this
            // method before FileWriter.Write is reached.
            var contents = GenerateSource( sourceCodeContext );
            VelroLor.Grammar.Common.Utility.FileWriter.Write( path, contents );
        }

        /// <summary>
        /// Returns the full text of the generated converter file. Every IncreaseTab call is matched
        /// by a DecreaseTab call, so the final closing brace comes out at the indentation the
        /// context copy started with.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var sw = new StringWriter();
            // All IncreaseTab and DecreaseTab calls below go to this copy rather than to the
            // context passed in, and the copy also supplies the project name for the namespace.
            var sourceCodeBuildContext = sourceCodeContext.CreateCopy();
            // "".PadLeft(n) yields a string of n spaces, which is how every emitted line is
            // indented; with n of 0 the line starts at the left margin.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using System;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            // These conditional-compilation lines are emitted into the generated file, so the
            // choice between Newtonsoft.Json and System.Text.Json is made when that file is
            // compiled, not here. Both libraries define a generic JsonConverter<T>, which lets one
            // class declaration serve both branches.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "#if NET472" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using Newtonsoft.Json.Linq;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using System.Text.Json;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "#endif" );
            sw.WriteLine();
            // This call uses the format overload, so the doubled brace {{ comes out as a single {.
            // The other lines are written without arguments and keep their single braces as
            // literal text.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", sourceCodeBuildContext.Project.ProjectName );
            // The indentation is raised once for the namespace body and once more after the class
            // header; the two DecreaseTab calls at the end undo these in reverse order.
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "public class YesNoQuestionJsonConverter : JsonConverter<YesNoQuestion> {" );
            sourceCodeBuildContext.IncreaseTab();



			// From here to the #elif, the members follow the Newtonsoft.Json JsonConverter<T>
			// contract: WriteJson, two private helpers and ReadJson.
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "#if NET472" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// Writes a boolean for YesNoQuestion" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "public override void WriteJson( JsonWriter jsonWriter, YesNoQuestion value, JsonSerializer jsonSerializer ) {" );
            // Each method body sits one step beyond its signature, and each try or if block adds
            // one more step. Every step is removed before its closing brace is written, which
            // keeps the generated braces aligned with the lines that opened them.
            sourceCodeBuildContext.IncreaseTab();
            
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "try {" );
            sourceCodeBuildContext.IncreaseTab();

            // The generated code looks at the value as a JToken so it can branch on the token
            // type. A Null token returns before anything is written, an Array token goes to
            // WriteArrayValues, and every other token goes to WriteSingleValue.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "var jToken = JToken.FromObject( value );" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Null ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "return;" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Array ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "WriteArrayValues( jsonWriter, jToken );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "else {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, jToken );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            // The generated catch wraps any failure in a SerializationException whose message
            // includes jsonWriter.Path and the value, and keeps the original exception as the
            // inner exception.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonWriter.Path, value );" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// Writes an array" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated helper brackets its output with WriteStartArray and WriteEndArray and
            // converts each child through WriteSingleValue; an array token with two entries
            // therefore becomes a JSON array of two booleans.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "private static void WriteArrayValues( JsonWriter jsonWriter, JToken jToken ) {" );
            sourceCodeBuildContext.IncreaseTab();

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "jsonWriter.WriteStartArray();" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "foreach ( var child in jToken.Children() ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, child );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "jsonWriter.WriteEndArray();" );

            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// Writes a single value" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "private static void WriteSingleValue( JsonWriter jsonWriter, JToken jToken ) {" );
            sourceCodeBuildContext.IncreaseTab();


            // The generated code converts the token back to YesNoQuestion and assigns it to a bool
            // with no cast, so it relies on an implicit conversion from YesNoQuestion to bool.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "var yesNoQuestionValue = jToken.ToObject<YesNoQuestion>();" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "bool booleanValue = yesNoQuestionValue;" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "jsonWriter.WriteValue( booleanValue );" );


            
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// Reads a boolean and converts to YesNoQuestion" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated ReadJson returns null for a JSON null token; otherwise it loads the
            // current token and converts it with ToObject<YesNoQuestion>. Failures are wrapped as
            // in WriteJson, using the reader's path and current value.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "public override YesNoQuestion ReadJson( JsonReader jsonReader, Type objectType, YesNoQuestion existingValue, bool hasExistingValue, JsonSerializer jsonSerializer ) {" );
            sourceCodeBuildContext.IncreaseTab();

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "try {" );
            sourceCodeBuildContext.IncreaseTab();

            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "if ( jsonReader.TokenType == JsonToken.Null ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "return null;" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

            // The array branch is written into the generated file only as comment text, so every
            // non-null token takes the JToken.Load path. The tab changes around it only shift the
            // indentation of those comment lines and of the two live statements.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "//if ( jsonReader.TokenType == JsonToken.StartArray ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "//    var token = JToken.Load( jsonReader );" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "//    return token.ToObject<List<YesNoQuestion>>();" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "//}" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "//else {" );
            sourceCodeBuildContext.IncreaseTab();
            // JToken.Load consumes the current token together with any nested tokens from the
            // reader, which leaves the reader past the value it has read.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "var token = JToken.Load( jsonReader );" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "return token.ToObject<YesNoQuestion>();" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "//}" );
            
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonReader.Path, jsonReader.Value );" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
			// The NET5_0 branch implements the System.Text.Json converter contract, with Read on a
			// Utf8JsonReader and Write on a Utf8JsonWriter. Its members carry parameter-level XML
			// documentation, unlike the NET472 members, which have only summary text.
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "#elif NET5_0" );
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The read." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <param name=\"reader\">" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The reader." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </param>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <param name=\"typeToConvert\">" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The type to convert." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </param>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The options." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </param>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <returns>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The <see cref=\"YesNoQuestion\"/>." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </returns>" );
			// The generated Read maps the JSON boolean to an instance by description: true returns
			// the YesNoQuestion found for "Yes" and false returns the one found for "No".
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "public override YesNoQuestion Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {" );
			sourceCodeBuildContext.IncreaseTab();
			// Utf8JsonReader.GetBoolean reads the current token and throws
			// InvalidOperationException when that token is not a JSON true or false.
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "var value = reader.GetBoolean();" );
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "if ( value ) {" );
			sourceCodeBuildContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "return YesNoQuestion.FindByDescription( \"Yes\" );" );
			sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "else {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "return YesNoQuestion.FindByDescription( \"No\" );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sourceCodeBuildContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine();

			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The write." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <param name=\"writer\">" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The writer." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </param>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The value." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </param>" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// The options." );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "/// </param>" );
            // The generated Write emits a JSON boolean for a non-null value and a JSON null
            // otherwise; the boolean comes from the same implicit conversion to bool used in the
            // Newtonsoft branch.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "public override void Write( Utf8JsonWriter writer, YesNoQuestion value, JsonSerializerOptions options ) {" );
            sourceCodeBuildContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "bool booleanValue = value;" );
			sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "if ( value != null ) {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "writer.WriteBooleanValue( booleanValue );" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "else {" );
            sourceCodeBuildContext.IncreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "writer.WriteNullValue();" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );
            // This single #endif closes the member-level #if NET472 / #elif NET5_0 block, so the
            // class and namespace braces that follow lie outside it and are shared by both
            // targets.
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "#endif" );

            // These two DecreaseTab calls mirror the IncreaseTab calls made after the namespace
            // and class headers, so the last brace is written at the indentation the copy started
            // with.
            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

            sourceCodeBuildContext.DecreaseTab();
            sw.WriteLine( "".PadLeft( sourceCodeBuildContext.CurrentIndentationAmount ) + "}" );

            // The caller receives the whole file as one string, and nothing is written to disk
            // here.
            return sw.ToString();
        }

    }
}
