/*
 * Generates the C# source of a JSON converter for the NullableCurrency model type and saves it
 * into the generated project's RestServiceReference folder. OutputClass builds the target path
 * from the context's output path and project name, gets the full text from GenerateSource, and
 * passes both to FileWriter. GenerateSource emits one class whose body is split by #if NET472 and
 * #elif NET5_0 into a Newtonsoft.Json converter and a System.Text.Json converter. Each converter
 * maps NullableCurrency to a bare JSON decimal. Indentation follows the context's tab level, which
 * each emitted block raises after its opening line and lowers before its closing brace.
 */
namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass
{
    using System.IO;
    using Common.CodeContext;
    using Common.Utility;

    /// <summary>
    /// Has only static members, so callers use OutputClass directly and never create an instance.
    /// </summary>
    public class NullableCurrencyJsonConverterWriter
    {
        public static void OutputClass( SourceCodeContext sourceCodeContext )
        {
            // The path is built with literal backslashes, so with OutputPath "C:\out" and
            // ProjectName "Shop" the file lands at
            // "C:\out\Library\Shop\RestServiceReference\NullableCurrencyJsonConverter.cs".
            var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\RestServiceReference\\NullableCurrencyJsonConverter.cs";
            // The whole source is built in memory first, and only the finished text is handed to
            // FileWriter.
            var sourceCode = GenerateSource( sourceCodeContext );

            FileWriter.Write( fileName, sourceCode );
        }


        private static string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            // All output goes into this in-memory buffer, and the text is returned at the end of
            // the method.
            var stringWriter = new StringWriter();
            // Every IncreaseTab and DecreaseTab below acts on this copy rather than on the
            // caller's sourceCodeContext. Each raise is matched by a later lowering, so the tab
            // level ends where it started.
            var context = sourceCodeContext.CreateCopy();

            // Each emitted line is prefixed by a run of spaces whose length is the current
            // indentation amount; PadLeft on an empty string yields exactly that many spaces.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );

            // The generated file picks its using directives by target framework: Newtonsoft under
            // NET472 and System.Text.Json under NET5_0. Both libraries define a generic
            // JsonConverter of T, so the class declaration emitted later can sit outside the #if
            // and be shared by both branches.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#if NET472" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Newtonsoft.Json.Linq;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Text.Json;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endif" );
            // This line uses the format overload of WriteLine, so {0} becomes the project name,
            // giving "using Shop.Model;" for ProjectName "Shop".
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Model;", context.Project.ProjectName );
            stringWriter.WriteLine();
            // Because this line also goes through the format overload, the doubled brace is needed
            // to emit a single literal "{" after the namespace name.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", context.Project.ProjectName );
            // The namespace body, and everything after it, is indented one level deeper than the
            // using directives.
            context.IncreaseTab();

            // Written with the single-argument WriteLine, so its braces and angle brackets reach
            // the output unchanged with no escaping.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class NullableCurrencyJsonConverter : JsonConverter<NullableCurrency> {" );
            context.IncreaseTab();
            // The NET472 branch holds WriteJson, its two helpers WriteArrayValues and
            // WriteSingleValue, and ReadJson. All four are placed inside the class body.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#if NET472" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Writes a decimal for NullableCurrency" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override void WriteJson( JsonWriter jsonWriter, NullableCurrency value, JsonSerializer jsonSerializer ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
            context.IncreaseTab();
            // The generated WriteJson first turns the value into a JToken so it can branch on the
            // token type. A Null token makes it return without writing anything to the JSON
            // writer.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var jToken = JToken.FromObject( value );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Null ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // Array tokens go through WriteArrayValues. Every other token type goes straight to
            // WriteSingleValue.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Array ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "WriteArrayValues( jsonWriter, jToken );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, jToken );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            context.IncreaseTab();
            // The {0} and {1} placeholders pass through unchanged because this is the
            // single-argument WriteLine. In the generated code, string.Format fills them at run
            // time with the writer's current path and the value. The escaped quotes become plain
            // quotes in the output.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonWriter.Path, value );" );
            // The caught exception is kept as the inner exception, so the original cause survives
            // the rethrow.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Writes an array" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static void WriteArrayValues( JsonWriter jsonWriter, JToken jToken ) {" );
            context.IncreaseTab();
            // The generated helper opens a JSON array, writes each child token through
            // WriteSingleValue, then closes the array; an empty array token produces just "[]".
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "jsonWriter.WriteStartArray();" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var child in jToken.Children() ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, child );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "jsonWriter.WriteEndArray();" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Writes a single value" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static void WriteSingleValue( JsonWriter jsonWriter, JToken jToken ) {" );
            context.IncreaseTab();
            // The token is turned back into a NullableCurrency and only its RawDecimal is written.
            // The JSON therefore holds a bare number, such as 12.50, instead of the object's
            // properties.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var nullableCurrencyValue = jToken.ToObject<NullableCurrency>();" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "jsonWriter.WriteValue( nullableCurrencyValue.RawDecimal );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Reads a decimal and converts to NullableCurrency" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override NullableCurrency ReadJson( JsonReader jsonReader, Type objectType, NullableCurrency existingValue, bool hasExistingValue, JsonSerializer jsonSerializer ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
            context.IncreaseTab();
            // In the generated ReadJson, a JSON null token returns null at once, before any token
            // is loaded.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( jsonReader.TokenType == JsonToken.Null ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // These lines begin with "//" inside the emitted text, so they are comments in the
            // generated code. The JToken.Load path below therefore handles every token that is not
            // null. The tab changes around them only keep the emitted layout aligned.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//if ( jsonReader.TokenType == JsonToken.StartArray ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//    var token = JToken.Load( jsonReader );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//    return token.ToObject<List<NullableCurrency>>();" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//else {" );
            context.IncreaseTab();
            // The generated code loads the current token, reads it as a decimal, and stores it in
            // RawDecimal. For example, JSON 19.99 yields a NullableCurrency whose RawDecimal is
            // 19.99.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var token = JToken.Load( jsonReader );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var nullableCurrency = new NullableCurrency {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "RawDecimal = token.Value<decimal>()" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "};" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return nullableCurrency;" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "//}" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // As in WriteJson, any failure while reading is wrapped with context and rethrown,
            // with the original exception as the inner one.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            context.IncreaseTab();
            // The message carries the reader's path and the raw token value the reader held when
            // the failure occurred.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonReader.Path, jsonReader.Value );" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // The NET5_0 branch replaces the whole Newtonsoft body with a Read and Write pair
            // built on Utf8JsonReader and Utf8JsonWriter.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0" );


            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The read." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"reader\">" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The reader." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"typeToConvert\">" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The type to convert." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The options." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The <see cref=\"NullableCurrency\"/>." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </returns>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override NullableCurrency Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {" );
            context.IncreaseTab();
            // GetDecimal reads only a JSON number token, so this Read expects a number at the
            // reader's current position. It passes that number to the NullableCurrency
            // constructor.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return new NullableCurrency( reader.GetDecimal() );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The write." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"writer\">" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The writer." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The value." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// The options." );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override void Write(Utf8JsonWriter writer, NullableCurrency value, JsonSerializerOptions options) {" );
            context.IncreaseTab();
            // Write treats RawDecimal as a nullable decimal. It writes the number when a value is
            // present and JSON null otherwise, so 5.25 becomes 5.25 and a missing value becomes
            // null. GetValueOrDefault is only reached after the null check.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( value.RawDecimal != null ) {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "writer.WriteNumberValue( value.RawDecimal.GetValueOrDefault() );" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "writer.WriteNullValue();" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // The #endif closes the framework split inside the class, so the closing braces that
            // follow are shared by both branches.
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endif" );
            // These last two lowerings close the class and then the namespace, which brings the
            // tab level back to its starting amount.
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            stringWriter.WriteLine();

            // The finished source is returned as one string, and the file itself is written by
            // OutputClass.
            return stringWriter.ToString();
        }
    }
}
