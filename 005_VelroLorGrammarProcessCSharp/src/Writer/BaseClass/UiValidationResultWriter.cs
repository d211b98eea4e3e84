/*
 * Generates the C# source text for a UiValidationResult model class and writes it to a file for
 * the current project. OutputClass builds the target path, asks GenerateSource for the text and
 * passes both to FileWriter.Write. GenerateSource builds the text line by line in a StringWriter.
 * It works on the context returned by CreateCopy and pads each line to that context's
 * CurrentIndentationAmount. IncreaseTab and DecreaseTab calls are balanced (ten of each), so
 * indentation returns to its starting level by the final closing brace. The generated class holds
 * string auto-properties plus three static methods that rebuild ValidationResult objects from
 * UiParameter lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Common;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {

	/// <summary>
	/// Stateless generator; all work happens in its two static methods, and nothing is kept between
	/// calls.
	/// </summary>
	public class UiValidationResultWriter {
		/// <summary>
		/// Entry point: the output location comes only from OutputPath and Project.ProjectName, and
		/// any existing file at that path is handed to FileWriter.Write to be written again. The
		/// separators are hard-coded backslashes, so with OutputPath "C:\Out" and ProjectName
		/// "Sample" the target becomes "C:\Out\Library\Sample\Model\UiValidationResult.cs".
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// Assemble the output path and filename. Note: This is configured for VelroLor-developed projects and will likely need to be adjusted for applications built using Renravel.
			string outputFilename = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Model\\UiValidationResult.cs";

			// Generate the source using the source code context
			string output = GenerateSource( sourceCodeContext );

			// Write the output to the output filename
			FileWriter.Write( outputFilename, output );
		}

		/// <summary>
		/// Returns the full source of the generated file as one string. Nothing is written to disk
		/// here, so the method can be called on its own to inspect or compare output.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			// The StringWriter buffers every emitted line; its ToString at the end is the method's
			// result.
			StringWriter writer = new StringWriter();
			// Every IncreaseTab and DecreaseTab below is applied to this copy, and every padded
			// line reads its indentation from it.
			SourceCodeContext context = sourceCodeContext.CreateCopy();

			/* This area configures imports required for all models. As such, we only need to calculate this out once for the project, not once per qualified name */

			// Writer namespace includes
			writer.WriteLine();
			// "".PadLeft(n) yields n spaces, so these using lines take whatever indentation the
			// context starts with; a negative amount would make PadLeft throw
			// ArgumentOutOfRangeException.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Linq;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			writer.WriteLine();

			// Write the using ModelLibraryName.Model so we have access to the model classes
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Model;", context.Project.ProjectName );
			// Blank line separating the project model using from the qualified-name usings that
			// follow.
			writer.WriteLine();

			/* RenravelProvidedQualifiedNames is a special list of QualifiedNames used to define, for example, the Allocation in BudgetBuilder as referring to the BudgetBuilder.Core.Model namespace instead of the BudgetBuilder.Model namespace. Also used to specify requirement for core model usage. */

			// Writer namespace includes
			List<string> listOfProcessedQualifiedNames = new List<string> { "VelroLor.Core.Common", context.Project.ProjectName };
			// Deduplication is keyed on Namespace, but the emitted using is
			// ModelSpecificNamespace. The list is seeded with "VelroLor.Core.Common" and the
			// project name, so qualified names in those namespaces are skipped. If two entries
			// share Namespace "X", only the first entry's ModelSpecificNamespace is written, and
			// any later entry with "X" is ignored.
			foreach ( QualifiedName renravelProvidedQualifiedName in context.Project.RenravelProvidedQualifiedNames ) {
				if ( !listOfProcessedQualifiedNames.Contains( renravelProvidedQualifiedName.Namespace ) ) {
					// These using lines are written without the indentation prefix used elsewhere.
					writer.WriteLine( "using {0};", renravelProvidedQualifiedName.ModelSpecificNamespace );
					listOfProcessedQualifiedNames.Add( renravelProvidedQualifiedName.Namespace );
				}
			}
			// Blank line before the namespace declaration opens.
			writer.WriteLine();

			// Write namespace
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.UiModel {{", context.Project.ProjectName );
			// From here on, every emitted line is indented one level deeper to sit inside the
			// namespace; the matching DecreaseTab comes just before the namespace's closing brace.
			context.IncreaseTab();

			// First throws InvalidOperationException when no qualified name's Name contains
			// "User". String.Contains is case-sensitive, so a name spelled "user" would not match.
			// When several match, the earliest one in list order wins.
			QualifiedName userQualifiedName = context.Project.RenravelProvidedQualifiedNames.First( renravelProvidedQualifiedName => renravelProvidedQualifiedName.Name.Contains( "User" ) );

			// The alias is written inside the namespace block, so it applies only within the
			// generated namespace.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using User = {0};", userQualifiedName.ModelSpecificQualifiedName );
			// Blank line between the alias and the class documentation.
			writer.WriteLine();

			// The generated XML doc comments are emitted as literal text, one WriteLine per
			// comment line, at the class's indentation.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Class housing the logic for UiValidationResult" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// The opening brace is closed by the line emitted after the DecreaseTab near the end
			// of the method.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class UiValidationResult {" );

			// Second indentation level: every member of the generated class is written one tab
			// deeper than the class declaration.
			context.IncreaseTab();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Id associated with the validation result" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Every generated property follows the same pattern: a five-line summary block, then a
			// string auto-property. Adding a property means copying one such block along with the
			// blank-line write that follows it.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string ValidationResultId { get; set; }" );

			// Blank lines between members keep the generated file readable; they carry no
			// indentation padding.
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Name Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string Name { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Name Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string Description { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// SeverityLevel Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string SeverityLevel { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Message Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string Message { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Category Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string Category { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Fix Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string Fix { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// TestXML Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string TestXML { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// IsError Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string IsError { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// IsSuppressed Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string IsSuppressed { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// IsOverridden Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string IsOverridden { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// IsOverridable Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string IsOverridable { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// OverriddenByFirstName Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string OverriddenByFirstName { get; set; }" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// OverriddenByLastName Auto-Property" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public string OverriddenByLastName { get; set; }" );

			writer.WriteLine();

			// The doc block and method below are emitted as text; their indentation follows the
			// same context, so the method body is one tab deeper than its signature.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  \"Rehydrates\" a ValidationResult instance from a list of UiParameters" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing a \"dehydrated\" Allocation instance</param>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>Null or a populated ValidationResult instance</returns>" );
			// The generated single-result loader creates an empty ValidationResult and lets the
			// ref overload replace or clear it. Its result is null when the parameter list is null
			// or empty. It is a loaded instance when an "Id" parameter yields a non-zero Id.
			// Otherwise it is the new, unmodified instance.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static ValidationResult LoadFromUiParameters( List<UiParameter> uiParameters ) {" );
			// Indents the three-line body of the generated method; the DecreaseTab two lines later
			// restores the member level before the closing brace.
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var rehydratedValidationResult = new ValidationResult();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "LoadFromUiParameters( ref rehydratedValidationResult, uiParameters );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return rehydratedValidationResult;" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  \"Rehydrates\" a ValidationResult instance from a list of UiParameters" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"rehydratedValidationResult\"></param>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing a \"dehydrated\" ValidationResult instance</param>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>Null or a populated ValidationResult instance</returns>" );
			// The generated ref overload changes the caller's variable rather than returning a
			// value, which is why the parameterless-return loader above can reuse it.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + " public static void LoadFromUiParameters( ref ValidationResult rehydratedValidationResult, List<UiParameter> uiParameters ) {" );
			context.IncreaseTab();

			//load initial values

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( uiParameters != null && uiParameters.Count > 0 ) {" );
			// Body of the generated null-and-count check.
			context.IncreaseTab();
			// The generated code reads "Id" only when a parameter with exactly that name exists;
			// UiParameter.GetString is never called for a missing name.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( uiParameters.Exists( uiParameter => uiParameter.Name == \"Id\" ) ) {" );
			context.IncreaseTab();
			// The generated code passes the string value of the "Id" parameter to
			// DateTimeAwareCryptographer.DecryptString and keeps the returned object; only its Id
			// member is used afterward.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var entityVersionData = DateTimeAwareCryptographer.DecryptString( UiParameter.GetString( uiParameters, \"Id\" ) );" );
			// An Id of 0 leaves the instance that was passed in untouched, so the caller keeps its
			// original object instead of loading one.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( entityVersionData.Id != 0 ) {" );
			context.IncreaseTab();
			// When the Id is non-zero, the reference is replaced with the result of
			// ValidationResult.Load, so the caller sees the loaded object.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "rehydratedValidationResult = ValidationResult.Load( entityVersionData.Id );" );
			// The three DecreaseTab calls that follow unwind the Id check, the "Id" existence
			// check and the outer parameter check, in that order. This lets the generated else
			// line up with its if.
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// The else belongs to the outer null-and-count check: a null or empty parameter list
			// sets the caller's variable to null.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "rehydratedValidationResult = null;" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// Returns to member level before closing the ref overload.
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  \"Rehydrates\" a list of Allocation instances from a list of UiParameters" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"uiParameters\">List of UiParameters containing \"dehydrated\" Allocation instances</param>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>Null or a populated list of Allocation instances</returns>" );
			// The generated list loader starts from null and keeps null for a null or empty input.
			// Otherwise it produces one entry per top-level UiParameter, each built from that
			// parameter's nested UiParameters by the single-result loader. For three parameters
			// the result has three entries, and any entry whose nested list is null or empty comes
			// back as null.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static List<ValidationResult> LoadListFromUiParameters( List<UiParameter> uiParameters ) {" );
			context.IncreaseTab();

			// Initialising to null is what the generated method returns when the if below is
			// skipped.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "List<ValidationResult> rehydratedValidationResults = null;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + " if ( uiParameters != null && uiParameters.Count > 0 ) {" );
			context.IncreaseTab();
			// Select keeps the input order and does not filter, so the list length always equals
			// uiParameters.Count.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "rehydratedValidationResults = uiParameters.Select( uiParameter => LoadFromUiParameters( uiParameter.UiParameters ) ).ToList();" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return rehydratedValidationResults;" );
			// Closes the list loader's body back to member level.
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			// Drops from member level to namespace level before the class's closing brace.
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			// Drops back to the starting indentation before closing the generated namespace.
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			// The buffered text is returned to OutputClass, which writes it to disk.
			return writer.ToString();
		}
	}
}
