/*
 * Generates, as C# source text, a JSON converter class for NullableInteger and writes it into the
 * project's RestServiceReference folder. OutputClass builds the target path, gets the text from
 * GenerateSource and hands both to FileWriter.Write. GenerateSource emits the text line by line
 * into a StringWriter, prefixing each line with spaces from the context's current indentation and
 * raising or lowering that indentation as it opens and closes blocks. The emitted file uses
 * preprocessor symbols, so one source compiles against Newtonsoft.Json under NET472 and against
 * System.Text.Json under NET5_0.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass {
    public class NullableIntegerJsonConverterWriter {
        /// <summary>
        /// Entry point for this generator; it holds no state of its own, so each call regenerates
        /// and rewrites the whole file from the given context.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path is joined with backslashes, so the separators are fixed whatever the
            // platform. For example, OutputPath "C:\out" and ProjectName "Shop" give
            // "C:\out\Library\Shop\RestServiceReference\NullableIntegerJsonConverter.cs".
            string filePath = string.Format("{0}\\Library\\{1}\\RestServiceReference\\NullableIntegerJsonConverter.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
            string source = GenerateSource( sourceCodeContext );
            FileWriter.Write( filePath, source );
        }

        /// <summary>
        /// Returns the full text of the generated file; nothing is written to disk here.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            StringWriter codeWriter = new StringWriter();
            // Every IncreaseTab and DecreaseTab call below goes through the object returned by
            // CreateCopy, not through the parameter, so the indentation steps are tracked on that
            // object only. The namespace name on the namespace line is still read from the
            // parameter.
            SourceCodeContext context = sourceCodeContext.CreateCopy();
            
            // Each emitted line starts with "".PadLeft(n), which is n spaces for the current
            // indentation amount. The opening usings therefore sit at whatever indentation the
            // context starts with.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using System;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using System.Runtime.Serialization;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;");
            // Preprocessor lines are emitted with the same padding; C# accepts whitespace before
            // '#', so the indented directives still take effect in the generated file.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "#if NET472");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using Newtonsoft.Json;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using Newtonsoft.Json.Linq;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using System.Text.Json;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;");
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "#endif");
            codeWriter.WriteLine();

            // This is the only line that passes a format argument to WriteLine, so its brace must
            // be escaped as "{{" to come out as a single "{". Every other line is passed as one
            // string with no arguments and is written literally. If arguments are ever added to
            // one of those lines, its braces and any "{0}" in it would need escaping.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", sourceCodeContext.Project.ProjectName );
            // Indentation levels from here on: namespace content at one step in, class members at
            // two, method bodies at three and deeper. Each IncreaseTab must be matched by a
            // DecreaseTab, or every later line shifts.
            context.IncreaseTab();

            // The class header sits outside the #if blocks, so the name
            // JsonConverter<NullableInteger> resolves to Newtonsoft.Json's generic converter under
            // NET472 and to System.Text.Json.Serialization's under NET5_0. Each branch then
            // supplies the overrides that its base class expects.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "public class NullableIntegerJsonConverter : JsonConverter<NullableInteger> {" );
            context.IncreaseTab();

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "#if NET472" );

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// Writes a int? for NullableInteger" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );

            // Generated WriteJson turns the value into a JToken first, then branches on the token
            // type. A null token returns without writing anything, an array token is written
            // element by element, and any other token is written as a single value.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "public override void WriteJson( JsonWriter jsonWriter, NullableInteger value, JsonSerializer jsonSerializer ) {" );
            context.IncreaseTab();

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "try {" );
            context.IncreaseTab();

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "var jToken = JToken.FromObject( value );" );

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Null ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "return;" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Array ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "WriteArrayValues( jsonWriter, jToken );" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, jToken );" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // Any failure inside the generated WriteJson is rethrown as a SerializationException
            // that carries the writer's JSON path and the value, with the original exception as
            // the inner exception.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            context.IncreaseTab();
            // The "{0}" and "{1}" in this emitted line are not formatted here, because WriteLine
            // gets no arguments. They reach the generated file as-is, where the generated
            // string.Format fills them in.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonWriter.Path, value );" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            codeWriter.WriteLine();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// Writes an array" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            // Generated WriteArrayValues wraps the children in WriteStartArray and WriteEndArray.
            // It writes each child through WriteSingleValue, so a token holding two elements
            // produces a JSON array of two raw integers.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "private static void WriteArrayValues( JsonWriter jsonWriter, JToken jToken ) {" );
            context.IncreaseTab();
            
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "jsonWriter.WriteStartArray();" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var child in jToken.Children() ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, child );" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "jsonWriter.WriteEndArray();" );

            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            codeWriter.WriteLine();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// Writes a single value" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            // Generated WriteSingleValue converts the token back into a NullableInteger and writes
            // only its RawInteger. The JSON therefore holds a plain number or null rather than an
            // object with a RawInteger property.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "private static void WriteSingleValue( JsonWriter jsonWriter, JToken jToken ) {" );
            context.IncreaseTab();
            
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "var nullableIntegerValue = jToken.ToObject<NullableInteger>();" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "jsonWriter.WriteValue( nullableIntegerValue.RawInteger );" );
            
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            codeWriter.WriteLine();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// Reads a int? and converts to NullableInteger" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "///" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );

            // Generated ReadJson returns null for a JSON null token. Otherwise it loads the
            // current token and builds a NullableInteger whose RawInteger is the token read as
            // int?.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "public override NullableInteger ReadJson( JsonReader jsonReader, Type objectType, NullableInteger existingValue, bool hasExistingValue, JsonSerializer jsonSerializer ) {" );
            context.IncreaseTab();
            
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "try {" );
            context.IncreaseTab();
            
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "if ( jsonReader.TokenType == JsonToken.Null ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            
            // The lines starting with "//" here are emitted as comments in the generated file, so
            // only the token load and the object construction below them compile. The IncreaseTab
            // and DecreaseTab pairs around them keep the generated indentation as if those comment
            // lines were real blocks.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "//if ( jsonReader.TokenType == JsonToken.StartArray ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "//    var token = JToken.Load( jsonReader );" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "//    return token.ToObject<List<NullableInteger>>();" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "//}" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "//else {" );
            context.IncreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "var token = JToken.Load( jsonReader );" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "var nullableInteger = new NullableInteger {" );
            context.IncreaseTab();
            // In the generated code, token.Value<int?>() yields the integer for a number token.
            // For example, a token of 7 gives RawInteger 7.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "RawInteger = token.Value<int?>()" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "};" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "return nullableInteger;" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "//}" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // Mirrors the WriteJson catch. It reports the reader's path and its current Value, and
            // wraps the original exception in a SerializationException.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
            context.IncreaseTab();
            
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonReader.Path, jsonReader.Value );" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
            
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // From here to #endif is the System.Text.Json branch, which overrides Read and Write
            // instead of ReadJson and WriteJson.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The read." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"reader\">" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The reader." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"typeToConvert\">" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The type to convert." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The options." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The <see cref=\"NullableInteger\"/>." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </returns>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "public override NullableInteger Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {" );
            context.IncreaseTab();

            // Generated Read builds the result from reader.GetInt32(), so the current token is
            // read as a 32-bit integer and passed to the NullableInteger constructor.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "return new NullableInteger( reader.GetInt32() );" );

            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            codeWriter.WriteLine();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The write." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"writer\">" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The writer." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The value." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// The options." );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "/// </param>" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "public override void Write( Utf8JsonWriter writer, NullableInteger value, JsonSerializerOptions options ) {" );
            context.IncreaseTab();

            // Generated Write emits a JSON number when RawInteger has a value and a JSON null
            // otherwise. For example, RawInteger 42 writes 42 and a null RawInteger writes null.
            // GetValueOrDefault is only reached after the null check, so the default it could
            // return is never written.
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "if ( value.RawInteger != null ) {" );
            context.IncreaseTab();

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "writer.WriteNumberValue( value.RawInteger.GetValueOrDefault() );" );

            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "else {" );
            context.IncreaseTab();

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "writer.WriteNullValue();" );

            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "#endif" );
            
            // These last two DecreaseTab calls close the class and then the namespace. After them
            // the copied context is back at its starting indentation, which is also where the
            // opening usings were written.
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            codeWriter.WriteLine("".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // The accumulated text is returned to OutputClass, which writes it to the file.
            return codeWriter.ToString();
        }
    }
}
