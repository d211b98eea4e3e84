/*
 * Writes the C# source of one project's abstract business-process base class as plain text and
 * saves it to a file. OutputClass builds the target path from the context's OutputPath and
 * ProjectName, asks GenerateSource for the full text, then hands both to FileWriter.
 * GenerateSource writes every generated line to a StringWriter, prefixed with spaces taken from a
 * copied context's current indentation. It raises or lowers that indentation around each emitted
 * block, so the nesting of the generated code matches its braces. The output holds using
 * directives, a namespace, the process class with its members and helpers, and two small abstract
 * input and output classes.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Process.CSharp.Writer.BaseClass {
	/// <summary>
	/// The class keeps no state of its own, and every value in the output comes from the
	/// SourceCodeContext passed in. Each call regenerates and rewrites the whole file.
	/// </summary>
	public class ProjectProcessWriter {
		/// <summary>
		/// Entry point of this writer. The path is built first, then the complete source text is
		/// produced, and only after that is anything written.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// ProjectName fills both {1} slots. For example, OutputPath "C:\Out" and ProjectName
			// "Acme" give "C:\Out\Library\Acme\Process\AcmeProcess.cs". The separators are literal
			// backslashes, not Path.Combine.
			string fileName = string.Format( "{0}\\Library\\{1}\\Process\\{1}Process.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
			// The text is fully generated in memory before FileWriter is called, so the writer
			// receives the finished contents in a single call.
			string fileContents = GenerateSource( sourceCodeContext );
			FileWriter.Write( fileName, fileContents );
		}

		/// <summary>
		/// Builds the generated file line by line and returns it as one string without touching the
		/// disk. The IncreaseTab and DecreaseTab calls below are balanced, 22 of each. This brings
		/// the final namespace brace back to the indentation the copied context started with.
		/// </summary>
		static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			// Collects every emitted line in memory. ToString at the end returns the accumulated
			// text.
			var stringWriter = new StringWriter();
			// All indentation changes below are made on this copy and not on sourceCodeContext
			// itself. The caller's context object is not the one passed to IncreaseTab or
			// DecreaseTab.
			var context = sourceCodeContext.CreateCopy();
			// "".PadLeft(n) yields n spaces. Every emitted line starts with this prefix, so the
			// amount reflects however many IncreaseTab calls are currently open. Lines written
			// without format arguments use WriteLine(string), so any braces in them are copied
			// literally.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Xml;" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Process;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			stringWriter.WriteLine();
			// These lines pass ProjectName as a format argument, so {0} is replaced. For
			// ProjectName "Acme" this emits "using Acme.CustomException;", and the three lines
			// below follow the same pattern.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.CustomException;", context.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Factory;", context.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Model;", context.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Repository;", context.Project.ProjectName );
			stringWriter.WriteLine();
			// Because a format argument is supplied, the opening brace must be doubled as {{ to
			// come out as a single literal brace in the generated namespace line.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.Process {{", context.Project.ProjectName );
			// Everything from here until the final DecreaseTab is generated one level inside the
			// namespace.
			context.IncreaseTab();
			// The generated class name comes from GetProcessSpecificName applied to ProjectName,
			// not from ProjectName directly. It is declared abstract and derives from
			// VelroLorBusinessProcess.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract class {0} : VelroLorBusinessProcess {{", context.Project.ProjectName.GetProcessSpecificName() );
			context.IncreaseTab();
			// The static constructor runs once before first use of the class and stamps the group,
			// name and id of the project into ALDENORSystem.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "static {0}() {{", context.Project.ProjectName.GetProcessSpecificName() );
			context.IncreaseTab();
			// Each value is placed between the quote characters exactly as the project supplies
			// it, with no escaping done here.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ALDENORSystem.Group = \"{0}\";", context.Project.GroupName );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ALDENORSystem.Name = \"{0}\";", context.Project.ProjectName );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ALDENORSystem.Value = \"{0}\";", context.Project.ProjectId );
			// Closes the static constructor body, returning to class-member indentation for the
			// properties that follow.
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Business process inputs" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public BusinessProcessInputs Inputs { get; set; }" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Business process outputs" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public BusinessProcessOutputs Outputs { get; set; }" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Overridden Validation results" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Read by the generated ProcessValidationCheck to decide which checks were overridden
			// in an earlier run. A null list means no check is treated as overridden.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public List<ValidationResult> OverriddenValidations { get; set; }" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Reversal process outputs" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public BusinessProcessOutputs ReversalOutputs { get; set; }" );
			stringWriter.WriteLine();
			// These abstract members are left for project-specific subclasses to implement.
			// InitializeInputs has one overload taking raw XML and one taking an already
			// deserialized NameValuePairInputCollection.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void InitializeInputs( string processInputCollectionXml, EventRegistration eventRegistration );" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void InitializeInputs( NameValuePairInputCollection processInputCollection, EventRegistration eventRegistration );" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract NameValuePairInputCollection DeserializeInputsXml( string processInputCollectionXml );" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract string GetOutputXml();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal abstract void StoreOutputs();" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Entry point for event processing" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// The generated dispatch chooses between redo and forward processing based on the
			// incoming registration.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected override VelroLorProcess ExecuteProcess( ALDENOREventRegistration executingEventRegistration ) {" );
			context.IncreaseTab();
			// A null registration skips the cast and the redo test entirely and falls through to
			// forward processing.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( executingEventRegistration != null ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistrationInstance = ( EventRegistration )executingEventRegistration;" );
			// Redo is chosen only when the cast registration has a
			// ResetToPendingByEventRegistration set. In every other case execution continues to
			// ExecuteForwardProcessing.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( eventRegistrationInstance.ResetToPendingByEventRegistration != null ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ExecuteRedoProcess();" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// Emitted one level up, outside both ifs, so it is the shared fallback for a null
			// registration and for a registration without a reset.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ExecuteForwardProcessing();" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Evaluate validation check" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"validationCheck\"></param>" );
			// Generated helper that runs one validation check, records its result in the caller's
			// list, and stops processing on an unexcused error.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected void ProcessValidationCheck( List<ValidationResult> validations, ValidationCheck validationCheck ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Determine if result has been overridden in the previous run" );
			// The lookup happens before Execute, so the check already carries IsOverridden and
			// OverriddenByUser when it runs. List.Find returns the first result with the same
			// Name, or null when none matches.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( OverriddenValidations != null ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var overriddenValidation = OverriddenValidations.Find( validationResult => validationResult.Name == validationCheck.Name );" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( overriddenValidation != null ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "validationCheck.IsOverridden = true;" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "validationCheck.OverriddenByUser = overriddenValidation.OverriddenByUser;" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Execute Validation" );
			// A null result from Execute is neither added to validations nor able to trigger the
			// exception.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var validation = validationCheck.Execute();" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( validation != null ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "validations.Add( validation );" );
			// An error stops processing only when it is neither overridden nor suppressed.
			// Warnings and excused errors are kept in the list and execution continues.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( validation.IsError && !validation.IsOverridden && !validation.IsSuppressed ) {" );
			context.IncreaseTab();
			// Written without format arguments, so {0} reaches the generated code unchanged.
			// There, string.Format fills it with the process's Name at run time. The exception
			// carries the whole list gathered so far, including the failing result.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ValidationResultException( string.Format( \"Error processing {0}\", Name ), validations );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			// Generated reversal of one impacted table. The entity instance is created from the
			// table's EntityName.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected override void ReverseImpactedTable( ImpactedTable impactedTable, ALDENOREventRegistration reversalEventRegistration, ALDENOREventRegistration eventRegistration ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var currentTable = EntityFactory.CreateEntity( impactedTable.EntityName );" );
			// When the event being reversed is the last history event for the table, its changes
			// are reversed directly.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( currentTable.IsLastHistoryEvent( reversalEventRegistration.EventRegistrationId, eventRegistration.EventRegistrationId ) ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "currentTable.ReverseEventChanges( reversalEventRegistration.EventRegistrationId, impactedTable.Operation, ( EventRegistration )eventRegistration );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
			context.IncreaseTab();
			// Otherwise ReverseNextEvent runs first, and only then are the event's own changes
			// reversed with the same arguments as in the direct branch.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "currentTable.ReverseNextEvent( reversalEventRegistration.EventRegistrationId, ( EventRegistration )eventRegistration );" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "currentTable.ReverseEventChanges( reversalEventRegistration.EventRegistrationId, impactedTable.Operation, ( EventRegistration )eventRegistration );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			// Delegates reversal of intersection entries entirely to the project's
			// IntersectionTableEntryRepository.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected override void ReverseIntersectionTableEntry( IntersectionTableEntry intersectionTableEntry ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IntersectionTableEntryRepository.ReverseIntersectionTableEntry( intersectionTableEntry );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#region Parameter \"Helper\" methods" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Extracts currency from NameValuePairInputCollection" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"nameValuePairInputCollection\"></param>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"nameOfParameter\"></param>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns></returns>" );
			// Generated helper that reads a Currency parameter from the input collection by name.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected Currency ExtractCurrencyInput( NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter ) {" );
			context.IncreaseTab();
			// The key is checked before the indexer is read. The value is returned only if it
			// really is a Currency.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( nameValuePairInputCollection.ContainsKey( nameOfParameter ) && nameValuePairInputCollection[nameOfParameter] is Currency ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( Currency )nameValuePairInputCollection[nameOfParameter];" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			// A missing key, a null value, or a value of any other type all produce a default new
			// Currency() rather than an exception.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return new Currency();" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Extracts nullable currency from NameValuePairInputCollection" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"nameValuePairInputCollection\"></param>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"nameOfParameter\"></param>" );
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns></returns>" );
			// Generated helper returning a NullableCurrency. It accepts a stored NullableCurrency,
			// nothing, or a boxed decimal.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected NullableCurrency ExtractNullableCurrencyInput( NameValuePairInputCollection nameValuePairInputCollection, string nameOfParameter ) {" );
			context.IncreaseTab();
			// First case: a value already stored as NullableCurrency is returned as is.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( nameValuePairInputCollection.ContainsKey( nameOfParameter ) && nameValuePairInputCollection[nameOfParameter] is NullableCurrency ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( NullableCurrency )nameValuePairInputCollection[nameOfParameter];" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// Second case: a missing key or a null value yields an empty new NullableCurrency().
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !nameValuePairInputCollection.ContainsKey( nameOfParameter ) || nameValuePairInputCollection[nameOfParameter] == null ) {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return new NullableCurrency();" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			// Remaining case: the object is unboxed as decimal. A boxed 5m becomes
			// NullableCurrency(5m). A boxed int 5 cannot be unboxed to decimal and throws
			// InvalidCastException.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return new NullableCurrency( ( decimal )nameValuePairInputCollection[nameOfParameter] );" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endregion" );
			stringWriter.WriteLine();
			// Closes the process class, returning to the namespace level for the two helper
			// classes that follow.
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			// Emitted inside the same namespace but as a sibling of the process class, since the
			// process class brace has already been written. The Inputs property refers to this
			// type.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract class BusinessProcessInputs {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public EventRegistration EventRegistration { get; set; }" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			stringWriter.WriteLine();
			// The Outputs and ReversalOutputs properties of the process class use this type.
			// DeletedEntities is declared here but not initialized.
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract class BusinessProcessOutputs {" );
			context.IncreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public List<BaseEntity> DeletedEntities { get; set; }" );
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// The last of the 22 decreases, bringing indentation back to the copied context's
			// starting level for the namespace's closing brace.
			context.DecreaseTab();
			stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// Returns everything written so far as one string. OutputClass is the method that
			// saves it to disk.
			return stringWriter.ToString();
		}
	}
}
