/*
 * Produces the C# source of a JSON converter class for a NullableDate type and saves it as a file
 * in the generated project's RestServiceReference folder. OutputClass builds the target file path
 * from the context's output path and project name, gets the text from GenerateSource and passes
 * both to FileWriter.Write. GenerateSource writes the code line by line into a StringWriter. It
 * tracks indentation on the object returned by CreateCopy rather than on the context it was given.
 * The emitted class has two bodies selected by preprocessor symbols: a Newtonsoft.Json version
 * under NET472 and a System.Text.Json version under NET5_0.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass {
    /// <summary>
    /// Holds no state. Both methods are static and work only from the SourceCodeContext passed in,
    /// so calls with different contexts do not affect each other.
    /// </summary>
    public class NullableDateJsonConverterWriter {
        /// <summary>
        /// Entry point for emitting the converter. The file name is fixed, so running this again
        /// for the same output path and project name targets the same file each time.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // Although named as a directory, this holds the full file path, joined with
            // backslashes. For example, an OutputPath of "out" and a ProjectName of "Demo" give
            // out\Library\Demo\RestServiceReference\NullableDateJsonConverter.cs.
            string outputDirectory = string.Format( "{0}\\Library\\{1}\\RestServiceReference\\NullableDateJsonConverter.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
            // The source text is built in full in memory before anything is handed to the file
            // writer.
            var generatedSource = GenerateSource( sourceCodeContext );
            FileWriter.Write( outputDirectory, generatedSource );
        }

        /// <summary>
        /// Returns the complete text of the converter file. Every line is prefixed with
        /// "".PadLeft(CurrentIndentationAmount), which produces that many spaces. Each IncreaseTab
        /// is paired with a DecreaseTab that runs before the matching closing brace is written, so
        /// each brace lines up with the line that opened its block.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            StringWriter stringWriter = new StringWriter();
            // All IncreaseTab and DecreaseTab calls below act on this object, so the nesting depth
            // is tracked here and not on sourceCodeContext.
            var codeContext = sourceCodeContext.CreateCopy();

            // With an indentation amount of 0, PadLeft adds nothing, and the using directives
            // start at column zero. An amount of 4 would add four spaces before each line.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            // The preprocessor lines are indented like ordinary code, which C# allows because
            // whitespace may come before a directive. The NET472 and NET5_0 symbols choose which
            // JSON library the generated file imports.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "#if NET472" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using Newtonsoft.Json.Linq;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using System.Text.Json;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "#endif" );
            // Leaves a blank line between the using block and the namespace declaration.
            stringWriter.WriteLine();

            // This call passes a format argument, so the text is treated as a format string and
            // the doubled brace is written as a single one. For example, a ProjectName of "Demo"
            // yields "namespace Demo.RestServiceReference {".
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", sourceCodeContext.Project.ProjectName );
            codeContext.IncreaseTab();

            // No format arguments are passed here, so the single brace is written as it stands.
            // Adding a format argument to this call would require the brace to be doubled.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "public class NullableDateJsonConverter : JsonConverter<NullableDate> {" );
            codeContext.IncreaseTab();

            // This directive opens the Newtonsoft.Json member set, which runs up to the #elif
            // written further down. Everything between them compiles only in the NET472 build of
            // the generated project.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "#if NET472" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// Writes a DateTime? for NullableDate" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "public override void WriteJson( JsonWriter jsonWriter, NullableDate value, JsonSerializer jsonSerializer ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "try {" );
            codeContext.IncreaseTab();

            // In the emitted WriteJson, the value is first turned into a JToken. A token of type
            // Null makes the method return without writing anything. An Array token is written
            // element by element, and any other token goes through WriteSingleValue.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "var jToken = JToken.FromObject( value );" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Null ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "return;" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Array ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "WriteArrayValues( jsonWriter, jToken );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "else {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, jToken );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            // The emitted catch block wraps any failure in a SerializationException. Its message
            // carries the writer's JSON path and the value, and the original exception is kept as
            // the inner exception.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            codeContext.IncreaseTab();

            // The quotes are escaped so that they appear in the generated file as a string
            // literal. The {0} and {1} placeholders are not formatted here, because this WriteLine
            // call has no format arguments. They stay for the generated string.Format to fill in.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonWriter.Path, value );" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );

            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// Writes an array" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted WriteArrayValues writes a start-array token, then sends each child of
            // the JToken through WriteSingleValue, then writes the end-array token. An empty array
            // therefore produces "[]".
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "private static void WriteArrayValues( JsonWriter jsonWriter, JToken jToken ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "jsonWriter.WriteStartArray();" );
            // The foreach line is emitted one level deeper than the method body, and the call
            // inside it one level deeper still.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "foreach ( var child in jToken.Children() ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, child );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "jsonWriter.WriteEndArray();" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// Writes a single value" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted WriteSingleValue converts the token back into a NullableDate with
            // ToObject. It then writes only that object's RawDate, so the JSON holds a plain date
            // value rather than an object.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "private static void WriteSingleValue( JsonWriter jsonWriter, JToken jToken ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "var nullableDateValue = jToken.ToObject<NullableDate>();" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "jsonWriter.WriteValue( nullableDateValue.RawDate );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// Reads a DateTime? and converts to NullableDate" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted ReadJson returns null for a JSON null token. Otherwise it loads the
            // current token and builds a NullableDate whose RawDate is the token read as
            // DateTime?.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "public override NullableDate ReadJson( JsonReader jsonReader, Type objectType, NullableDate existingValue, bool hasExistingValue, JsonSerializer jsonSerializer ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "try {" );
            codeContext.IncreaseTab();

            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "if ( jsonReader.TokenType == JsonToken.Null ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "return null;" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            // These lines are emitted as comment text, so the StartArray branch does not take part
            // in the generated ReadJson. The indentation changes around them only affect how the
            // comment lines are laid out.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "//if ( jsonReader.TokenType == JsonToken.StartArray ) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "//    var token = JToken.Load( jsonReader );" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "//    return token.ToObject<List<NullableDate>>();" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "//}" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "//else {" );
            codeContext.IncreaseTab();
            // In the generated code this line is not commented out, so it always runs once the
            // null check has passed. JToken.Load consumes the reader's current token, including
            // every nested token when it is an object or array.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "var token = JToken.Load( jsonReader );" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "var nullableDate = new NullableDate {" );
            codeContext.IncreaseTab();
            // In the generated code, Value<DateTime?>() converts the loaded token. If the token
            // cannot be converted, the exception it raises is caught by the catch block emitted
            // below.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "RawDate = token.Value<DateTime?>()" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "};" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "return nullableDate;" );
            // This DecreaseTab undoes the IncreaseTab used for the commented "else" lines, so the
            // "//}" below lines up with "//else {".
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "//}" );

            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            codeContext.IncreaseTab();

            // Unlike the write path, this message takes both the path and the value from the
            // reader. At this point the reader's Value reflects its position after JToken.Load.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonReader.Path, jsonReader.Value );" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );

            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            // This begins the System.Text.Json member set, which compiles only when NET5_0 is
            // defined. These overrides are named Read and Write rather than ReadJson and
            // WriteJson, because the generated class inherits a different JsonConverter<T> under
            // each symbol.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The read." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <param name=\"reader\">" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The reader." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <param name=\"typeToConvert\">" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The type to convert." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The options." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <returns>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The <see cref=\"NullableDate\"/>." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </returns>" );
            // The emitted Read takes the current token as a DateTime with reader.GetDateTime() and
            // passes it to a NullableDate constructor. Unlike ReadJson, it has no try/catch
            // wrapper.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "public override NullableDate Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "return new NullableDate( reader.GetDateTime() );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The write." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <param name=\"writer\">" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The writer." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The value." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// The options." );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "/// </param>" );
            // The emitted Write writes RawDate as a JSON string when it has a value and writes a
            // JSON null otherwise. Unlike WriteJson, it always writes a token.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "public override void Write(Utf8JsonWriter writer, NullableDate value, JsonSerializerOptions options) {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "if ( value.RawDate != null ) {" );
            codeContext.IncreaseTab();
            // The null check on the line before guarantees that GetValueOrDefault returns the
            // stored date and not the default value.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "writer.WriteStringValue( value.RawDate.GetValueOrDefault() );" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "else {" );
            codeContext.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "writer.WriteNullValue();" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            // This closes the conditional block opened under NET472, so the generated class
            // contains only one of the two member sets in any build.
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "#endif" );

            // The two closing braces written here end the class and then the namespace. They bring
            // the indentation back to its starting amount, because 22 increases are matched by 22
            // decreases.
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            codeContext.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( codeContext.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // Returns the text gathered so far. The StringWriter only exists inside this method,
            // so each call starts from an empty buffer.
            return stringWriter.ToString();
        }
    }
}
