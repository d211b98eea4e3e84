/*
 * Generates the C# source of a JSON converter for the Currency type and writes it to a fixed path
 * under the output directory. OutputClass builds the file path, calls GenerateSource and passes
 * the finished text to FileWriter. GenerateSource adds each generated line to a StringWriter,
 * padded with spaces taken from the indentation level of a context obtained from CreateCopy. The
 * generated class holds two bodies behind #if NET472 and #elif NET5_0. One uses Newtonsoft.Json
 * and the other System.Text.Json; both write a Currency as its RawDecimal number and read a number
 * back into a Currency.
 */
namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass
{
    using System;
    using System.IO;

    using VelroLor.Grammar.Common.CodeContext;
    using VelroLor.Grammar.Common.Utility;

    /// <summary>
    /// The currency public class json converter writer.
    /// </summary>
    public class CurrencyJsonConverterWriter
    {
        /// <summary>
        /// The output public class.
        /// </summary>
        /// <param name="sourceCodeContext">
        /// The source code context.
        /// </param>
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // The path is built with hard-coded backslashes. For example, OutputPath C:\out and
            // project name Shop give
            // C:\out\Library\Shop\RestServiceReference\CurrencyJsonConverter.cs.
            var fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\RestServiceReference\\CurrencyJsonConverter.cs";
            var source = GenerateSource(sourceCodeContext);

            // The whole file is built in memory before this single write, so nothing is written if
            // GenerateSource throws.
            FileWriter.Write(fileName, source);
        }

        /// <summary>
        /// The generate source.
        /// </summary>
        /// <param name="sourceCodeContext">
        /// The source code context.
        /// </param>
        /// <returns>
        /// The <see cref="T:String"/>.
        /// </returns>
        private static String GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Each WriteLine below pads an empty string to CurrentIndentationAmount spaces, so the
            // output's indentation follows the IncreaseTab and DecreaseTab calls. Each IncreaseTab
            // is matched by a DecreaseTab before the brace it governs is closed, which keeps
            // nested blocks aligned. When inserting generated lines, keep those pairs balanced or
            // every later line shifts.
            var stringWriter = new StringWriter();
            // Indentation changes go to the object from CreateCopy, while the project name below
            // is still read from sourceCodeContext itself.
            var newContext = sourceCodeContext.CreateCopy();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using System;");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using System.Collections.Generic;");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using System.Runtime.Serialization;");
            // These directives are written as plain text, so they are evaluated when the generated
            // project compiles, not here. NET472 selects the Newtonsoft usings and NET5_0 selects
            // the System.Text.Json usings; a target defining neither symbol compiles neither set.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "#if NET472");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using Newtonsoft.Json;");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using Newtonsoft.Json.Linq;");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "#elif NET5_0");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using System.Text.Json;");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using System.Text.Json.Serialization;");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "#endif");
            // This WriteLine overload treats its text as a composite format, so {0} is replaced by
            // the project name. For example, project Shop produces "using Shop.Model;".
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "using {0}.Model;", sourceCodeContext.Project.ProjectName);
            stringWriter.WriteLine();

            // Because a format argument is passed, the literal opening brace must be written as
            // {{, so Shop yields "namespace Shop.RestServiceReference {". Lines written without
            // arguments, like the class header, keep single braces. Adding an argument to such a
            // line would require doubling every brace in it.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "namespace {0}.RestServiceReference {{", sourceCodeContext.Project.ProjectName);
            newContext.IncreaseTab();

            // Both Newtonsoft.Json and System.Text.Json.Serialization define a generic
            // JsonConverter<T>, so this one header serves whichever branch the directives select.
            // The override signatures emitted below match each library's base class.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "public class CurrencyJsonConverter : JsonConverter<Currency> {");
            newContext.IncreaseTab();

            // Everything emitted from here to the #elif is the Newtonsoft variant of the converter
            // members.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "#if NET472");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// Writes a decimal for Currency");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "public override void WriteJson( JsonWriter jsonWriter, Currency value, JsonSerializer jsonSerializer ) {");
            newContext.IncreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "try {");
            newContext.IncreaseTab();

            // The generated WriteJson first turns the value into a JToken so it can branch on the
            // token type. A Null token returns without writing anything, an Array token goes to
            // WriteArrayValues, and any other token goes to WriteSingleValue.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "var jToken = JToken.FromObject( value );");

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "if ( jToken.Type == JTokenType.Null ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "return;");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "if ( jToken.Type == JTokenType.Array ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "WriteArrayValues( jsonWriter, jToken );");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "else {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "WriteSingleValue( jsonWriter, jToken );");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            // Any failure inside the generated try is rethrown as a SerializationException
            // carrying the writer path and the value. The {0} and {1} in the next line are not
            // expanded by this generator, because that WriteLine call gets no arguments. They
            // reach the generated code unchanged for its own string.Format at run time.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "catch ( Exception exception ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonWriter.Path, value );");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "throw new SerializationException( message, exception );");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            newContext.DecreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// Writes an array");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </summary>");
            // The generated helper wraps the token's children in WriteStartArray and WriteEndArray
            // and sends each child through WriteSingleValue. A token with three children therefore
            // produces a JSON array of three numbers.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "private static void WriteArrayValues( JsonWriter jsonWriter, JToken jToken ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "jsonWriter.WriteStartArray();");

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "foreach ( var child in jToken.Children() ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "WriteSingleValue( jsonWriter, child );");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "jsonWriter.WriteEndArray();");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// Writes a single value");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "private static void WriteSingleValue( JsonWriter jsonWriter, JToken jToken ) {");
            newContext.IncreaseTab();
            // The generated helper converts the token back into a Currency and writes only
            // RawDecimal. A Currency whose RawDecimal is 12.50 is serialized as the bare number
            // 12.50, not as an object.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "var currencyValue = jToken.ToObject<Currency>();");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "jsonWriter.WriteValue( currencyValue.RawDecimal );");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// Reads a decimal and converts to Currency");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "///");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "public override Currency ReadJson( JsonReader jsonReader, Type objectType, Currency existingValue, bool hasExistingValue, JsonSerializer jsonSerializer ) {");
            newContext.IncreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "try {");
            newContext.IncreaseTab();

            // In the generated ReadJson, a JSON null token returns null straight away, before any
            // token is loaded from the reader.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "if ( jsonReader.TokenType == JsonToken.Null ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "return null;");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            // These lines are emitted with a leading //, so they are comments in the generated
            // file and the array branch never runs there. The IncreaseTab after the //else line
            // only indents the live read lines beneath it by one extra level.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "//if ( jsonReader.TokenType == JsonToken.StartArray ) {");
            newContext.IncreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "//    var token = JToken.Load( jsonReader );");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "//    return token.ToObject<List<Currency>>();");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "//}");

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "//else {");
            newContext.IncreaseTab();

            // The live read path loads the current token and takes its decimal value into
            // RawDecimal. For example, JSON input 12.50 becomes a Currency with RawDecimal 12.50.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "var token = JToken.Load( jsonReader );");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "var currency = new Currency {");
            newContext.IncreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "RawDecimal = token.Value<decimal>()");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "};");

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "return currency;");

            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "//}");

            newContext.DecreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            // Read failures are wrapped the same way as write failures, using the reader's path
            // and current value. As with the write message, the placeholders are left for the
            // generated string.Format to fill at run time.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "catch ( Exception exception ) {");
            newContext.IncreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonReader.Path, jsonReader.Value );");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "throw new SerializationException( message, exception );");
            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            newContext.DecreaseTab();
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            // From here to #endif the members target System.Text.Json, which uses the Read and
            // Write override names with a Utf8JsonReader and a Utf8JsonWriter.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "#elif NET5_0");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The read.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <param name=\"reader\">");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The reader.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </param>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <param name=\"typeToConvert\">");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The type to convert.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </param>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <param name=\"options\">");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The options.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </param>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <returns>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The <see cref=\"Currency\"/>.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </returns>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "public override Currency Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {");
            newContext.IncreaseTab();

            // The generated Read passes the reader's current number straight to a Currency
            // constructor taking a decimal. Unlike the Newtonsoft variant it has no try/catch, so
            // exceptions from GetDecimal reach the caller unwrapped.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "return new Currency( reader.GetDecimal() );");
            newContext.DecreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The write.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </summary>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <param name=\"writer\">");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The writer.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </param>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <param name=\"value\">");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The value.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </param>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// <param name=\"options\">");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// The options.");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "/// </param>");
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "public override void Write(Utf8JsonWriter writer, Currency value, JsonSerializerOptions options) {");
            newContext.IncreaseTab();

            // The generated Write emits RawDecimal as a JSON number, matching the output of the
            // Newtonsoft branch, so both targets serialize a Currency the same way.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "writer.WriteNumberValue( value.RawDecimal );");
            newContext.DecreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            // #endif closes the directive block before the class brace, so the class header and
            // closing braces are shared by both variants.
            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "#endif");
            // This decrease and the one after the class brace undo the class and namespace
            // increases, bringing the copy back to its starting level. As a result the closing
            // braces line up with the lines that opened them.
            newContext.DecreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");

            newContext.DecreaseTab();

            stringWriter.WriteLine("".PadLeft(newContext.CurrentIndentationAmount) + "}");
            stringWriter.WriteLine();

            // The returned string is the whole generated file, ending with the blank line written
            // just above.
            return stringWriter.ToString();
        }
    }
}
