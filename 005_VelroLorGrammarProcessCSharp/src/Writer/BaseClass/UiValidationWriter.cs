/*
 * Generates the C# source of a `UiValidation` model class for the project named in the
 * `SourceCodeContext` and writes it to disk. `OutputClass` builds the target path, gets the full
 * text from `GenerateSource`, and passes both to `FileWriter.Write`. `GenerateSource` emits the
 * text line by line into a `StringWriter`. It prefixes each line with as many spaces as the
 * context copy's `CurrentIndentationAmount`, and moves that amount with paired `IncreaseTab` and
 * `DecreaseTab` calls. The emitted class turns a list of `ValidationResult` into
 * `UiValidationResult` entries, encrypting ids with `DateTimeAwareCryptographer`, and exposes two
 * cached "Yes"/"No" string flags.
 */
using System.IO;
using System.Collections.Generic;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;


namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
	/// <summary>
	/// Holds only static members, so callers use it without creating an instance.
	/// </summary>
	public class UiValidationWriter {
		/// <summary>
		/// The path is joined with backslashes, so with OutputPath "C:\out" and ProjectName "Demo"
		/// the file goes to "C:\out\Library\Demo\Model\UiValidation.cs". The generated namespace is
		/// "Demo.UiModel", even though the folder is Model.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			var filePath = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Model\\UiValidation.cs";

			// The whole text is built in memory before anything is written, so a failure during
			// generation leaves no partial file.
			var fileSource = GenerateSource( sourceCodeContext );

			FileWriter.Write( filePath, fileSource );
		}

		/// <summary>
		/// Builds the complete source text and returns it as one string. Every `"".PadLeft(n)`
		/// yields exactly n spaces, so the layout of the output depends only on how the
		/// `IncreaseTab` and `DecreaseTab` calls below are balanced.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var outputTextWriter = new StringWriter();

			// All indentation changes below are made on the object returned by `CreateCopy`, not
			// on the context passed in.
			var tempSourceCodeContext = sourceCodeContext.CreateCopy();

			// The using lines are written at the copy's starting indentation, so a context that
			// already carries indentation shifts the whole generated file right by that amount.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );

			outputTextWriter.WriteLine();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );

			outputTextWriter.WriteLine();

			// This overload of `WriteLine` treats the string as a composite format, so the project
			// name replaces {0}. With ProjectName "Demo" this emits "using Demo.Model;".
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", tempSourceCodeContext.Project.ProjectName );

			outputTextWriter.WriteLine();

			// Because this call has a format argument, "{{" is needed to emit a single literal
			// brace. Lines written without arguments, such as the class declaration, use a plain
			// "{". Adding an argument to one of those lines would require doubling its braces.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.UiModel {{", tempSourceCodeContext.Project.ProjectName );

			// Every `IncreaseTab` from here on is matched by a `DecreaseTab` before the closing
			// brace of the same block. Removing or reordering one misaligns every following line
			// and leaves the final namespace brace indented.
			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Class housing the logic for UiValidation" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public class UiValidation {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Title Auto-Property" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public string Title { get; set; }" );

			outputTextWriter.WriteLine();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Id associated with the event detail" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public string EventDetailId { get; set; }" );

			outputTextWriter.WriteLine();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// UiValidationResults Auto-Property" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public List<UiValidationResult> UiValidationResults { get; set; }" );

			outputTextWriter.WriteLine();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Determines if the validation contains errors" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The emitted property is computed on first read and stored in `_containsError`. After
			// that, later changes to `UiValidationResults` do not alter the value returned.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "private string _containsError;" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public string ContainsError {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "get {" );

			tempSourceCodeContext.IncreaseTab();

			// The emitted guard recomputes only while the cached field is null or empty. Once it
			// holds "Yes" or "No", the stored value is returned directly.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( _containsError ) ) {" );

			tempSourceCodeContext.IncreaseTab();

			// `Exists` is a `List<T>` method, so the generated property relies on
			// `UiValidationResults` staying a `List`. The comparison is exact and case-sensitive.
			// For example, a result with IsError "Yes" and IsOverridden "No" makes the flag "Yes".
			// A result with IsError "Yes" and IsOverridden "Yes" does not, nor does one with
			// IsError "yes".
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( UiValidationResults.Exists( uiValidationResult => uiValidationResult.IsError == \"Yes\" && uiValidationResult.IsOverridden == \"No\" ) ) {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "_containsError = \"Yes\";" );

			// Indentation is reduced before the closing brace is written so that the brace lines
			// up with its if rather than with the body.
			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "else {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "_containsError = \"No\";" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "return _containsError;" );

			// The two decreases around these closing braces step back out of the get accessor and
			// then the property. The next member therefore starts at class-body indentation.
			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			outputTextWriter.WriteLine();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// Determines if any validations exist" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Uses the same cached Yes/No pattern as `ContainsError`, but tests only whether the
			// list has any entries, regardless of error or override state.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "private string _validationExists;" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public string ValidationExists {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "get {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( _validationExists ) ) {" );

			tempSourceCodeContext.IncreaseTab();

			// `Any()` is a LINQ extension, which is why "using System.Linq;" is emitted at the
			// top. An empty list yields "No", and a list with one warning-only entry yields "Yes".
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( UiValidationResults.Any() ) {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "_validationExists = \"Yes\";" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "else {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "_validationExists = \"No\";" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "return _validationExists;" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			outputTextWriter.WriteLine();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///  Constructor" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "///" );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The generated constructor always creates the list first. A null argument therefore
			// yields an empty list, and both flags then read "No" instead of throwing on `Exists`
			// or `Any`.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "public UiValidation( List<ValidationResult> validationResults ) {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "UiValidationResults = new List<UiValidationResult>();" );

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( validationResults != null ) {" );

			tempSourceCodeContext.IncreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var validationResult in validationResults ) {" );

			tempSourceCodeContext.IncreaseTab();

			// `EventDetailId` is assigned only while it is still null or empty. Normally it
			// therefore comes from the first result's `EventRegistrationId`, and later results'
			// registration ids are not used for it.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( EventDetailId ) ) {" );

			tempSourceCodeContext.IncreaseTab();

			// The current time is passed to the encryption call together with the id.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "EventDetailId = DateTimeAwareCryptographer.Encrypt( validationResult.EventRegistrationId, DateTime.Now );" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "UiValidationResults.Add( new UiValidationResult {" );

			tempSourceCodeContext.IncreaseTab();

			// Each result's `Id` is encrypted in its own call with its own `DateTime.Now` reading,
			// separate from the `EventDetailId` encryption above.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "ValidationResultId = DateTimeAwareCryptographer.Encrypt( validationResult.Id, DateTime.Now )," );

			// The remaining fields are copied straight across without conversion. `TestXML` is
			// emitted last with no trailing comma, so any field added after it needs a comma
			// appended to the `TestXML` line.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "Category = validationResult.Category," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "Description = validationResult.Description," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "Fix = validationResult.Fix," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "IsError = validationResult.IsError," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "IsOverridable = validationResult.IsOverridable," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "IsOverridden = validationResult.IsOverridden," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "IsSuppressed = validationResult.IsSuppressed," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "Message = validationResult.Message," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "Name = validationResult.Name," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "SeverityLevel = validationResult.SeverityLevel," );
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "TestXML = validationResult.TestXML" );

			tempSourceCodeContext.DecreaseTab();

			// Closes both the object initializer and the `Add` call begun at
			// "UiValidationResults.Add( new UiValidationResult {".
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "} );" );

			tempSourceCodeContext.DecreaseTab();

			// The closing braces from here down end, in order, the foreach, the null check, the
			// constructor, the class and the namespace. Each is preceded by one `DecreaseTab`,
			// which returns the indentation to its starting amount.
			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			tempSourceCodeContext.DecreaseTab();

			outputTextWriter.WriteLine( "".PadLeft( tempSourceCodeContext.CurrentIndentationAmount ) + "}" );

			// Returns everything accumulated in the `StringWriter` as the complete file text.
			return outputTextWriter.ToString();
		}
	}
}
