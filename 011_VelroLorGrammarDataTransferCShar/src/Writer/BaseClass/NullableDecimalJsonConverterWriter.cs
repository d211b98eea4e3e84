/*
 * Generates the C# source of a NullableDecimalJsonConverter class for one project and writes it to
 * disk. OutputClass builds the target path, has GenerateSource produce the whole file as one
 * string, and hands both to FileWriter.Write. GenerateSource emits the file line by line into a
 * StringWriter. It pads each line with spaces taken from the indentation of a copied context, and
 * raises or lowers that indentation around every block it opens or closes. The emitted class
 * carries two bodies chosen by preprocessor symbols: Newtonsoft.Json WriteJson/ReadJson under
 * NET472 and System.Text.Json Read/Write under NET5_0.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;

// ReSharper disable StringLiteralTypo

namespace VelroLor.Grammar.DataTransfer.CSharp.Writer.BaseClass
{
	/// <summary>
	/// Holds only static members, so callers use OutputClass directly and never create an instance.
	/// </summary>
	public class NullableDecimalJsonConverterWriter
	{
		/// <summary>
		/// Entry point for this writer. It needs the context's OutputPath and Project.ProjectName
		/// to be set, because both go into the target path and ProjectName also goes into the
		/// generated namespace.
		/// </summary>
		public static void OutputClass(
			SourceCodeContext sourceCodeContext )
		{
			// The path is built with hard-coded backslash separators; for example, OutputPath
			// "Out" and ProjectName "Sales" give
			// Out\Library\Sales\RestServiceReference\NullableDecimalJsonConverter.cs.
			var fileName = string.Format( "{0}\\Library\\{1}\\RestServiceReference\\NullableDecimalJsonConverter.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
			var classString = GenerateSource( sourceCodeContext );

			// The text is produced in full before this call, so nothing is written if
			// GenerateSource throws.
			FileWriter.Write( fileName, classString );
		}

		/// <summary>
		/// Returns the complete converter source as text. The passed context is read for the
		/// project name and for its starting indentation, and every tab change is made on a copy.
		/// </summary>
		private static string GenerateSource(
			SourceCodeContext sourceCodeContext )
		{
			var stringWriter = new StringWriter();
			// All IncreaseTab and DecreaseTab calls below go to this copy and never to the
			// sourceCodeContext passed in.
			var indentedSourceCodeContextCopy = sourceCodeContext.CreateCopy();

			// "".PadLeft(n) yields n spaces, so these first lines start at whatever indentation
			// the incoming context already had.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using System;" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			
			// The generated file picks its JSON library at compile time. The usings inside #if
			// NET472 bring in Newtonsoft.Json, and those inside #elif NET5_0 bring in
			// System.Text.Json, so only one set is active.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "#if NET472" );
				// The deeper tabs on these generator lines only shape this source file. The
				// emitted using lines get the same padding as the #if line around them.
				stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
				stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using Newtonsoft.Json.Linq;" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "#elif NET5_0" );
				stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Text.Json;" );
				stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "#endif" );
			stringWriter.WriteLine();

			// This WriteLine overload treats the text as a format string, so {0} becomes the
			// project name and {{ becomes a single brace. For example, ProjectName "Sales" gives
			// "namespace Sales.RestServiceReference {".
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "namespace {0}.RestServiceReference {{", sourceCodeContext.Project.ProjectName );
			// Every IncreaseTab in this method is matched by a DecreaseTab, so indentation is back
			// at its starting level by the final closing brace. An unmatched change would shift
			// every later line.
			indentedSourceCodeContextCopy.IncreaseTab();

			// The same declaration serves both targets. JsonConverter<NullableDecimal> binds to
			// the Newtonsoft or the System.Text.Json base class, depending on which using block is
			// active.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "public class NullableDecimalJsonConverter : JsonConverter<NullableDecimal> {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			// Start of the Newtonsoft.Json members: WriteJson, its two helpers, and ReadJson.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "#if NET472" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// Writes a decimal? for NullableDecimal" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			// Emitted WriteJson first turns the value into a JToken and lets the token type choose
			// the output. A Null token writes nothing, an Array goes through WriteArrayValues, and
			// any other token goes through WriteSingleValue.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "public override void WriteJson( JsonWriter jsonWriter, NullableDecimal value, JsonSerializer jsonSerializer ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			// JToken.FromObject( value ) uses its own default serializer, not the jsonSerializer
			// argument, and the token it builds decides the branch taken below.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "var jToken = JToken.FromObject( value );" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Null ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// For a Null token the emitted method returns early and writes nothing to jsonWriter.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "return;" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "if ( jToken.Type == JTokenType.Array ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// The generated else is attached to this Array test, so the Null check above is a
			// separate early return rather than part of the chain.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "WriteArrayValues( jsonWriter, jToken );" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "else {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// Any token that is neither Null nor Array is treated as one NullableDecimal and
			// written through WriteSingleValue.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, jToken );" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			// The emitted catch wraps any failure in a SerializationException whose message
			// carries the writer's current JSON path and the value, with the original exception
			// kept as the inner exception.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// This is the single-argument WriteLine, so the braces in {0} and {1} are copied
			// literally into the generated code. The generated string.Format fills them at run
			// time.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonWriter.Path, value );" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// Writes an array" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			// Emitted WriteArrayValues writes an array start, passes each child token to
			// WriteSingleValue, then writes the array end. An empty token yields just the start
			// and end of an array.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "private static void WriteArrayValues( JsonWriter jsonWriter, JToken jToken ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "jsonWriter.WriteStartArray();" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "foreach ( var child in jToken.Children() ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// Each array element is converted and written one by one, so every element of the
			// array goes through the same single-value path.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "WriteSingleValue( jsonWriter, child );" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "jsonWriter.WriteEndArray();" );

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// Writes a single value" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "private static void WriteSingleValue( JsonWriter jsonWriter, JToken jToken ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			// Emitted WriteSingleValue converts the token back into a NullableDecimal and writes
			// its RawDecimal. Newtonsoft's WriteValue for a decimal? writes a number when it has a
			// value and a JSON null when it does not.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "var nullableDecimalValue = jToken.ToObject<NullableDecimal>();" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "jsonWriter.WriteValue( nullableDecimalValue.RawDecimal );" );

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// Reads a decimal? and converts to NullableDecimal" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			// Emitted ReadJson handles a null token first, then reads any other token through
			// JToken. The existingValue and hasExistingValue arguments are not used in the emitted
			// body.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "public override NullableDecimal ReadJson( JsonReader jsonReader, Type objectType, NullableDecimal existingValue, bool hasExistingValue, JsonSerializer jsonSerializer ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "try {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			// The check runs before JToken.Load, so a JSON null returns null without consuming a
			// token into a JToken.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "if ( jsonReader.TokenType == JsonToken.Null ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "return null;" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			// These lines are emitted with leading slashes and stay comments in the generated
			// file.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "//if ( jsonReader.TokenType == JsonToken.StartArray ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "//    var token = JToken.Load( jsonReader );" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "//    return token.ToObject<List<NullableDecimal>>();" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "//}" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "//else {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// JToken.Load reads the whole current token from jsonReader, and Value<decimal?>()
			// converts it to a nullable decimal that becomes RawDecimal. For example, the JSON
			// number 12.5 yields a NullableDecimal whose RawDecimal is 12.5.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "var token = JToken.Load( jsonReader );" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "var nullableDecimal = new NullableDecimal {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "RawDecimal = token.Value<decimal?>()" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "};" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "return nullableDecimal;" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "//}" );

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			// As in WriteJson, any failure is rethrown as a SerializationException. Here the
			// message uses the reader's path and its current raw Value, and the original exception
			// is kept inside it.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "var message = string.Format( \"Failed to serialize name: {0}, value{1}\", jsonReader.Path, jsonReader.Value );" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "throw new SerializationException( message, exception );" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			// Start of the System.Text.Json members, which are compiled only when NET5_0 is
			// defined and NET472 is not.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "#elif NET5_0" );

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The read." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"reader\">" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The reader." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"typeToConvert\">" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The type to convert." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The options." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <returns>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The <see cref=\"NullableDecimal\"/>." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </returns>" );
			// Emitted Read receives the reader by ref, as the System.Text.Json converter API
			// requires, and typeToConvert and options are not used in its body.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "public override NullableDecimal Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			// Builds the result directly from reader.GetDecimal() on the current token through a
			// NullableDecimal constructor that takes a decimal, with no separate null branch.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "return new NullableDecimal( reader.GetDecimal() );" );

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			stringWriter.WriteLine();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The write." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"writer\">" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The writer." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"value\">" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The value." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </param>" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// <param name=\"options\">" );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// The options." );
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "/// </param>" );
			// Emitted Write mirrors the Newtonsoft single-value path: a number when RawDecimal has
			// a value, and a JSON null otherwise.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "public override void Write(Utf8JsonWriter writer, NullableDecimal value, JsonSerializerOptions options) {" );
			indentedSourceCodeContextCopy.IncreaseTab();

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "if ( value.RawDecimal != null ) {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// GetValueOrDefault is called only inside the non-null branch, so the value written
			// here is always the stored decimal and never the zero default.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "writer.WriteNumberValue( value.RawDecimal.GetValueOrDefault() );" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); 

			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "else {" );
			indentedSourceCodeContextCopy.IncreaseTab();
			// Unlike the NET472 WriteJson, which writes nothing when the value's token is null,
			// this branch writes an explicit JSON null.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "writer.WriteNullValue();" );
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" ); 

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			// Closes the preprocessor choice. Everything after it is shared by both targets.
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "#endif" );

			// These two DecreaseTab calls undo the class and namespace increases from the top, so
			// the last two braces close the class and then the namespace at their own levels.
			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			indentedSourceCodeContextCopy.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( indentedSourceCodeContextCopy.CurrentIndentationAmount ) + "}" );

			// Returns the accumulated text. OutputClass writes it unchanged to the computed path.
			return stringWriter.ToString();
		}
	}
}
