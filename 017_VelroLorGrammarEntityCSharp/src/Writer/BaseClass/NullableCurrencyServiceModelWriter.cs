/*
 * Generates the C# source of a NullableCurrency data-contract class for a project's Service.Model
 * namespace and writes it to a file. OutputClass builds the target path, gets the text from
 * GenerateSource, and passes both to FileWriter. GenerateSource emits the class line by line into
 * a StringWriter and tracks indentation on writingSourceCodeContext as it opens and closes each
 * block. The emitted class holds Id, Symbol, Code and a nullable RawDecimal. It fills them from
 * the project's model NullableCurrency through its constructor and converts back to that model
 * type through a static Convert method.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	using Common.Utility;
	using VelroLor.Grammar.Common.CodeContext;
	using System;
	using System.IO;

	/// <summary>
	/// Holds no fields; both members are static, and the only changing state is the indentation
	/// level inside GenerateSource.
	/// </summary>
	public class NullableCurrencyServiceModelWriter {
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// With OutputPath "Out" and ProjectName "Acme" the path is
			// Out\Library\Acme\Service\Model\NullableCurrency.cs; the backslash separators are
			// fixed in the format string, not taken from the platform.
			var outputFilePath = String.Format( "{0}\\Library\\{1}\\Service\\Model\\NullableCurrency.cs",
			                                    sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
			var outputText = GenerateSource( sourceCodeContext );
			// The whole text is generated before this call, so an exception during generation
			// happens before any write.
			FileWriter.Write( outputFilePath, outputText );
		}

		/// <summary>
		/// Writes the output top down in the order it appears in the file; each emitted opening
		/// brace is followed by IncreaseTab and each closing brace is preceded by DecreaseTab, and
		/// the nine increases and nine decreases pair up.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var writer = new StringWriter();
			// All IncreaseTab and DecreaseTab calls below go to writingSourceCodeContext, never to
			// sourceCodeContext.
			var writingSourceCodeContext = sourceCodeContext.CreateCopy();
			// Each line is prefixed by PadLeft on an empty string, which yields
			// CurrentIndentationAmount spaces; an amount of 8 gives eight spaces before the text.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "using System.Runtime.Serialization;" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( sourceCodeContext.CurrentIndentationAmount ) + "using ProtoBuf;" );
			writer.WriteLine();
			// This WriteLine overload treats the whole concatenated string as a format, so literal
			// braces must be doubled as {{; lines written without an argument, such as the class
			// opener, use the plain overload and take single braces. A single brace in a formatted
			// line throws FormatException.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Service.Model {{", sourceCodeContext.Project.ProjectName );
			writingSourceCodeContext.IncreaseTab();
			// For project Acme this emits an alias AcmeNullableCurrency for
			// Acme.Model.NullableCurrency, letting the generated class share the name
			// NullableCurrency while still naming the model type.
			writer.WriteLine("".PadLeft(writingSourceCodeContext.CurrentIndentationAmount) + "using {0}NullableCurrency = {0}.Model.NullableCurrency;", sourceCodeContext.Project.ProjectName);
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// NullableCurrency Data Contract" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "[DataContract]" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public class NullableCurrency {" );
			writingSourceCodeContext.IncreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Default Parameterless Constructor" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public NullableCurrency() {}" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Parameterized Constructor" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The generated constructor takes the model type through the alias and copies from it.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public NullableCurrency( {0}NullableCurrency nullableCurrency ) {{", sourceCodeContext.Project.ProjectName );
			writingSourceCodeContext.IncreaseTab();
			// A null argument skips Initialize, leaving Id at 0, Symbol and Code null and
			// RawDecimal null.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "if ( nullableCurrency != null ) {" );
			writingSourceCodeContext.IncreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "Initialize( nullableCurrency );" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// " );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieves the Id value of the internal VelroLor.Core.Common.CurrencyDefinition instance" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// " );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The Order values 1 to 4 set the order of the four members in the data contract.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "[DataMember( Order = 1 )]" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public int Id { get; set; }" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft(writingSourceCodeContext.CurrentIndentationAmount) + "/// Retrieves the Symbol value of the internal VelroLor.Core.Common.CurrencyDefinition instance" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "[DataMember( Order = 2 )]" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public string Symbol { get; set; }" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Retrieves the Code value of the internal VelroLor.Core.Common.CurrencyDefinition instance" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "[DataMember( Order = 3 )]" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public string Code { get; set; }" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Represents the decimal value of the Nullable currency" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// RawDecimal is the only member with a second attribute, CompatibilityLevel at
			// Level240, named through the ProtoBuf using written at the top.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "[DataMember( Order = 4 ), CompatibilityLevel( CompatibilityLevel.Level240 )]" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public decimal? RawDecimal { get; set; }" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Initialize NullableCurrency" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Initialize copies all four members without checks; the constructor's null test is
			// its only guard, so generated code calling it with null would throw
			// NullReferenceException.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "protected void Initialize( {0}NullableCurrency nullableCurrency ) {{", sourceCodeContext.Project.ProjectName );
			writingSourceCodeContext.IncreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "Id = nullableCurrency.Id;" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "Symbol = nullableCurrency.Symbol;" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "Code = nullableCurrency.Code;" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "RawDecimal = nullableCurrency.RawDecimal;" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// Convert from Service Entity NullableCurrency" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Convert runs the other way, from the generated service class back to the aliased
			// model type.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "public static {0}NullableCurrency Convert( NullableCurrency nullableCurrency ) {{", sourceCodeContext.Project.ProjectName );
			writingSourceCodeContext.IncreaseTab();
			// The model instance is created before the null test, so a null argument returns a
			// default instance, never null.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "var rehydratedNullableCurrency = new {0}NullableCurrency();", sourceCodeContext.Project.ProjectName );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "if ( nullableCurrency == null ) {" );
			writingSourceCodeContext.IncreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "return rehydratedNullableCurrency;" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();
			// Id takes priority over Code: Id 5 with a Code set copies only 5; Id 0 with a
			// non-empty Code copies only Code; Id 0 with a null or empty Code copies neither.
			// Symbol is not copied in any branch.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "if ( nullableCurrency.Id != 0 ) {" );
			writingSourceCodeContext.IncreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "rehydratedNullableCurrency.Id = nullableCurrency.Id;" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "else if ( !string.IsNullOrEmpty( nullableCurrency.Code ) ) {" );
			writingSourceCodeContext.IncreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "rehydratedNullableCurrency.Code = nullableCurrency.Code;" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			// RawDecimal sits outside the Id and Code branches, so it is copied in every non-null
			// case, including when it is null itself.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "rehydratedNullableCurrency.RawDecimal = nullableCurrency.RawDecimal;" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "return rehydratedNullableCurrency;" );
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );

			// Closes the generated class; DecreaseTab comes first so the brace lines up with the
			// class declaration.
			writingSourceCodeContext.DecreaseTab();
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );
			writingSourceCodeContext.DecreaseTab();
			// Closes the namespace at the starting indentation, leaving writingSourceCodeContext
			// at the level it had before any IncreaseTab.
			writer.WriteLine( "".PadLeft( writingSourceCodeContext.CurrentIndentationAmount ) + "}" );

			// Returns the complete text; writing it to disk is left to OutputClass.
			return writer.ToString();
		}
	}
}
