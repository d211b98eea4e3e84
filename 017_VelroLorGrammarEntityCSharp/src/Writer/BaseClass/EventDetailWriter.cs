/*
 * Generates the C# source text of an EventDetail model class for one project and writes it to a
 * file under the project's output folder. OutputClass builds the target path and calls
 * GenerateSource. GenerateSource writes each line of the generated file into a StringWriter in
 * order: usings, the namespace and user alias, fields, constructors, cloned date and priority
 * properties, lazily loaded properties, then static loading and conversion helpers. Indentation
 * comes from a SourceCodeContext copy, and its IncreaseTab and DecreaseTab calls are paired around
 * each emitted block, so the emitted lines and the tab calls must stay in step. The generated
 * class wraps an EventRegistration and either copies its values up front or reads them lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	/// <summary>
	/// Provides EventDetail Writing based on a 
	///  project's knowledge of its grammar
	/// </summary>
	public class EventDetailWriter {
		/// <summary>
		/// Entry point: derives the output file path from the context's OutputPath and the project
		/// name, generates the full source text, then writes it. The path uses backslash
		/// separators, so OutputPath "out" with ProjectName "Shop" gives
		/// out\Library\Shop\Model\EventDetail.cs. Generation finishes entirely in memory before
		/// FileWriter.Write is reached, so if generation throws, nothing is written by this call.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			var output = string.Format( "{0}\\Library\\{1}\\Model\\EventDetail.cs",
			                            sourceCodeContext.OutputPath,
			                            sourceCodeContext.Project.ProjectName );
			// The whole text is produced first, so the file receives one complete string rather
			// than being built up line by line.
			var source = GenerateSource( sourceCodeContext );

			// FileWriter.Write receives the path and the finished text together; how an existing
			// file at that path is treated is decided there.
			FileWriter.Write( output, source );
		}

		/// <summary>
		/// Builds the whole generated file as one string. Every indented line is prefixed with
		/// "".PadLeft(CurrentIndentationAmount), which is that many spaces, so an amount of 4 gives
		/// four spaces. A line's indentation therefore depends only on how many IncreaseTab and
		/// DecreaseTab calls come before it. The method ends with the indentation back at its
		/// starting amount, because each increase is matched by a later decrease.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var writer = new System.IO.StringWriter();
			// All indentation changes in this method are made on the object returned by
			// CreateCopy. The passed-in context is read only once more, for its project's
			// qualified names in the using loop below.
			var sourceCodeContextClone = sourceCodeContext.CreateCopy();

			// Fixed usings come first, at the context's starting indentation. They are written
			// without format arguments, so they contain no placeholders and need no escaped
			// braces.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System;" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System.Linq;" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );

			// Namespaces already covered. The seed values keep both VelroLor.Core.Common and the
			// project's own namespace from ever being emitted as a "using X.Model;" line by the
			// loop below. The list also removes duplicates: each namespace is written at most
			// once, however many qualified names share it.
			var writtenUsings = new List<string>{
				"VelroLor.Core.Common",
				sourceCodeContextClone.Project.ProjectName
			};

			// Emits one "using <Namespace>.Model;" line per distinct namespace, in the order first
			// seen. For example, namespaces Billing, Billing, Stock and Shop with project Shop
			// produce "using Billing.Model;" then "using Stock.Model;". Shop is skipped by the
			// seed and the second Billing by the Contains check. Contains uses ordinary
			// case-sensitive string comparison, so two namespaces that differ only in case are
			// both written.
			foreach ( var renravelProvidedQualifiedName in sourceCodeContext.Project.RenravelProvidedQualifiedNames ) {
				if ( !writtenUsings.Contains( renravelProvidedQualifiedName.Namespace ) ) {
					// Uses the WriteLine(format, arg) overload, which substitutes the namespace
					// for {0}. Any literal brace added to this text would have to be written as {{
					// or }}.
					writer.WriteLine( "using {0}.Model;", renravelProvidedQualifiedName.Namespace );
					writtenUsings.Add( renravelProvidedQualifiedName.Namespace );
				}
			}
			// Blank line separating the usings from the namespace declaration in the generated
			// file.
			writer.WriteLine();

			// Opens the generated namespace named after the project. "{{" is how a format string
			// writes a literal brace, so project Shop produces "namespace Shop.Model {". The
			// matching closing brace is the last line written, after the final DecreaseTab.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "namespace {0}.Model {{",
			                   sourceCodeContextClone.Project.ProjectName );
			// Everything from here until the final DecreaseTab sits one level inside the
			// namespace.
			sourceCodeContextClone.IncreaseTab();

			// Chooses which qualified name the per-project user alias points to. An exact,
			// case-sensitive match of ModelType with "DataTransfer" picks the data-transfer name.
			// Any other value, including a null ModelType, picks the model name. For project Shop
			// this writes "using ShopUser = <qualified name>;" inside the namespace. The fields
			// and properties below refer to ShopUser, so the alias line and those references must
			// be built from the same ProjectName.
			if ( sourceCodeContextClone.IdentityToken.ModelType == "DataTransfer" ) {
				writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}User = {1};",
				                   sourceCodeContextClone.Project.ProjectName,
				                   sourceCodeContextClone.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName );
			}
			else {
				// The else branch writes the same alias name as the branch above; only the target
				// qualified name differs, so the rest of the generated class does not depend on
				// which branch ran.
				writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using {0}User = {1};",
				                   sourceCodeContextClone.Project.ProjectName,
				                   sourceCodeContextClone.IdentityToken.QualifiedName.ModelSpecificQualifiedName );
			}
			writer.WriteLine();

			// The XML doc comment for the generated class is emitted as ordinary text lines. They
			// carry no format arguments, so their content is written exactly as given.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Class housing the logic for EventDetail" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
			// The class body starts here. The following IncreaseTab places fields, properties and
			// methods one level deeper, until the DecreaseTab just before the class's closing
			// brace near the end.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public class EventDetail {" );
			sourceCodeContextClone.IncreaseTab();

			// Backing fields of the generated class. Both generated constructors assign the six
			// date and priority fields through the cloning setters, so these fields are never left
			// null. The user, yes/no and related-event fields start null and are filled on first
			// read by the lazy-loading getters. The two lists start as empty lists, which those
			// getters treat the same as unloaded.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private NullableDate _executedDate;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private NullableDate _executionStartTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private NullableDate _executionEndTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private NullableDate _addedTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private NullableDate _modifiedTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private NullableInteger _executionPriority;" );
			// The three user fields get their type from the alias line written above, for example
			// ShopUser for project Shop, so the ProjectName used here must match the one in that
			// alias.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private {0}User _addedByUser;", sourceCodeContextClone.Project.ProjectName );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private {0}User _executedByUser;", sourceCodeContextClone.Project.ProjectName );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private {0}User _modifiedByUser;", sourceCodeContextClone.Project.ProjectName );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private YesNoQuestion _isComplete;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private YesNoQuestion _scheduledByUser;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private EventDetail _reversedByEvent;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private EventDetail _deletedByEvent;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private EventDetail _resetToPendingByEvent;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private EventDetail _scheduledByEvent;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private List<EventDetail> _scheduledEvents = new List<EventDetail>();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "private List<ValidationResult> _validationResults = new List<ValidationResult>();" );
			writer.WriteLine();

			// The wrapped registration. Its private setter means only the generated constructors
			// assign it. It stays null on an object built with the parameterless constructor, and
			// then none of the lazy loaders below load anything.
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "internal EventRegistration EventRegistration { get; private set; }" );
			writer.WriteLine();
			// Plain auto-properties. The parameterised constructor copies them from the
			// registration or its EventProcess. The parameterless constructor leaves them at their
			// defaults: 0, the default DateTime and null strings.
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public int Id { get; set; }");
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public DateTime EffectiveDate { get; set; }");
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public string DisplayName { get; set; }");
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public string InputView { get; set; }");
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public string ResultView { get; set; }");
			writer.WriteLine("".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public string Tags { get; set; }" );
			writer.WriteLine();

			// Doc comment lines for the generated parameterless constructor, emitted with the same
			// indentation as the constructor signature that follows.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "/// <summary>" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "///  " );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "/// Default Parameter-less constructor" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "///  " );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "/// </summary>" );
			// Parameterless constructor. Its six assignments go through the cloning property
			// setters, which gives the backing fields non-null values, so their getters can call
			// Clone on an existing field.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public EventDetail() {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutedDate = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionStartTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionEndTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "AddedTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ModifiedTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionPriority = new NullableInteger();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "}" );
			writer.WriteLine();

			// Doc comment lines for the parameterised constructor, written at class-level
			// indentation like every other member header.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "/// <summary>" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "///  " );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "/// Parameterised constructor" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "///  " );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "/// </summary>" );
			// The parameterised constructor stores the registration first, because the copying
			// below and every lazy getter read it through the EventRegistration property. With a
			// non-null registration, the six date and priority values pass through the setters, so
			// a null value there becomes a new empty NullableDate or NullableInteger rather than a
			// null field. Id, EffectiveDate and the four strings are copied directly. A null
			// registration falls back to the same empty values as the parameterless constructor.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "public EventDetail( EventRegistration eventRegistration ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "EventRegistration = eventRegistration;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "if ( EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutedDate = EventRegistration.ExecutedDate;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionStartTime = EventRegistration.ExecutionStartTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionEndTime = EventRegistration.ExecutionEndTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "AddedTime = EventRegistration.AddedTime;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ModifiedTime = EventRegistration.ModifiedTime;" );
			// ExecutionPriority, DisplayName, InputView, ResultView and Tags come from the
			// registration's EventProcess, while the dates, Id and EffectiveDate come from the
			// registration itself.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionPriority = EventRegistration.EventProcess.ExecutionPriority;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "Id = EventRegistration.EventRegistrationId;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "EffectiveDate = EventRegistration.EffectiveDate;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "DisplayName = EventRegistration.EventProcess.DisplayName;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "InputView = EventRegistration.EventProcess.InputView;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ResultView = EventRegistration.EventProcess.ResultView;" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "Tags = EventRegistration.EventProcess.Tags;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "}" );
			// Null registration: the same six empty values as the parameterless constructor, so
			// the getters of the cloned properties still have a field to clone.
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutedDate = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionStartTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionEndTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "AddedTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ModifiedTime = new NullableDate();" );
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "ExecutionPriority = new NullableInteger();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "}" );
			// Ends the constructor body and returns the indentation to class level.
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft(sourceCodeContextClone.CurrentIndentationAmount) + "}" );
			writer.WriteLine();

			#region Clone Support Writing
			// These #region and #endregion lines are text written into the generated file. They
			// are separate from the generator's own regions around this code.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "#region Property Clone Support" );
			writer.WriteLine();

			// Each of the six cloned properties follows one pattern. The getter returns a Clone of
			// the backing field, cast back to the field's type. The setter stores a new empty
			// instance for null, or what value.Clone() returns otherwise. Callers therefore
			// exchange Clone results with these properties instead of the field's own reference,
			// and once a constructor has run, a read does not return null.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public NullableDate ExecutedDate {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get { return ( NullableDate )_executedDate.Clone(); }" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set {" );
			sourceCodeContextClone.IncreaseTab();
			// ReferenceEquals is emitted rather than ==, so any equality operator the value's type
			// may define cannot change the outcome of this null test.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executedDate = new NullableDate();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			// The cast is needed because Clone is called through a signature returning a general
			// object type. It must name the same type as the field, or the generated code will not
			// assign.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executedDate = ( NullableDate )value.Clone();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public NullableDate ExecutionStartTime {" );
			sourceCodeContextClone.IncreaseTab();
			// Same getter and setter pattern as ExecutedDate, here for the execution start time
			// field.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get { return ( NullableDate )_executionStartTime.Clone(); }" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executionStartTime = new NullableDate();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executionStartTime = ( NullableDate )value.Clone();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same pattern again for the execution end time.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public NullableDate ExecutionEndTime {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get { return ( NullableDate )_executionEndTime.Clone(); }" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executionEndTime = new NullableDate();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executionEndTime = ( NullableDate )value.Clone();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same pattern for the time the event was added.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public NullableDate AddedTime {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get { return ( NullableDate )_addedTime.Clone(); }" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_addedTime = new NullableDate();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_addedTime = ( NullableDate )value.Clone();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same pattern for the time the event was last modified.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public NullableDate ModifiedTime {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get { return ( NullableDate )_modifiedTime.Clone(); }" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_modifiedTime = new NullableDate();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_modifiedTime = ( NullableDate )value.Clone();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same pattern with NullableInteger. The getter cast, the setter cast and the new
			// instance in the null branch must all name NullableInteger to match the field.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public NullableInteger ExecutionPriority {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get { return ( NullableInteger )_executionPriority.Clone(); }" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ReferenceEquals( value, null ) ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executionPriority = new NullableInteger();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executionPriority = ( NullableInteger )value.Clone();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Closes the generated clone-support region. The indentation here is back at class
			// level because each property's tab calls were balanced.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "#endregion" );
			writer.WriteLine();
			#endregion
			#region Lazy Loading Writing
			// Lazy-loading properties. Each getter fills its field from the registration only when
			// the field is null (or, for the lists, empty) and a registration is present, then
			// returns the field. If the registration's value is itself null, the field stays null
			// and the next read asks the registration again. Each setter stores the value as
			// given, without cloning. Assigning null makes the getter load from the registration
			// again on the next read.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "#region Lazy Loading Support" );
			writer.WriteLine();

			// The property type is the ProjectName-based alias, so this line passes a format
			// argument and must write its opening brace as {{. For project Shop it emits "public
			// ShopUser AddedByUser {".
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public {0}User AddedByUser {{", sourceCodeContextClone.Project.ProjectName );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			// The registration is read only until a non-null value has been cached. After that,
			// later changes to the registration's AddedByUser are not reflected by this property.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( _addedByUser == null && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_addedByUser = EventRegistration.AddedByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _addedByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _addedByUser = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same lazy pattern as AddedByUser, reading the executing user from the registration.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public {0}User ExecutedByUser {{", sourceCodeContextClone.Project.ProjectName );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( _executedByUser == null && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_executedByUser = EventRegistration.ExecutedByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _executedByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _executedByUser = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same lazy pattern, reading the modifying user from the registration.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public {0}User ModifiedByUser {{", sourceCodeContextClone.Project.ProjectName );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( _modifiedByUser == null && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_modifiedByUser = EventRegistration.ModifiedByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _modifiedByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _modifiedByUser = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// IsComplete and ScheduledByUser are written without format arguments, so their braces
			// are single, unlike those of the user properties above.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public YesNoQuestion IsComplete {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( _isComplete == null && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_isComplete = EventRegistration.IsComplete;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _isComplete;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _isComplete = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// ScheduledByUser is derived rather than copied. It is No when the registration has no
			// scheduling registration. Otherwise it is the negation of HasAttachedEntity() on that
			// scheduling registration. So a scheduling registration with an attached entity gives
			// the false case, and one without gives the true case.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public YesNoQuestion ScheduledByUser {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( _scheduledByUser == null && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( EventRegistration.ScheduledByEventRegistration == null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + " _scheduledByUser = YesNoQuestion.No;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + " _scheduledByUser = !EventRegistration.ScheduledByEventRegistration.HasAttachedEntity();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _scheduledByUser;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _scheduledByUser = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// The four related-event properties wrap a related registration in a new EventDetail
			// only when the registration, the related registration and that related registration's
			// EventProcess are all non-null. Otherwise the getter returns null, or whatever value
			// was set earlier. The EventProcess check matters because the parameterised
			// constructor reads several values from EventProcess.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public EventDetail ReversedByEvent {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if( _reversedByEvent == null && EventRegistration != null && EventRegistration.ReversedByEventRegistration != null && EventRegistration.ReversedByEventRegistration.EventProcess != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			// Each wrapped related event is built once and then cached, so repeated reads return
			// the same EventDetail instance. Its own related events also load lazily, so a chain
			// of events is followed only as far as it is read.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_reversedByEvent = new EventDetail( EventRegistration.ReversedByEventRegistration );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _reversedByEvent;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _reversedByEvent = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same rule as ReversedByEvent, for the deleting registration.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public EventDetail DeletedByEvent {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if( _deletedByEvent == null && EventRegistration != null && EventRegistration.DeletedByEventRegistration != null && EventRegistration.DeletedByEventRegistration.EventProcess != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_deletedByEvent = new EventDetail( EventRegistration.DeletedByEventRegistration );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _deletedByEvent;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _deletedByEvent = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same rule, for the registration that reset this one to pending.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public EventDetail ResetToPendingByEvent {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if( _resetToPendingByEvent == null && EventRegistration != null && EventRegistration.ResetToPendingByEventRegistration != null && EventRegistration.ResetToPendingByEventRegistration.EventProcess != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_resetToPendingByEvent = new EventDetail( EventRegistration.ResetToPendingByEventRegistration );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _resetToPendingByEvent;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _resetToPendingByEvent = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same rule, for the scheduling registration, which ScheduledByUser above also
			// inspects.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public EventDetail ScheduledByEvent {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if( _scheduledByEvent == null && EventRegistration != null && EventRegistration.ScheduledByEventRegistration != null && EventRegistration.ScheduledByEventRegistration.EventProcess != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_scheduledByEvent = new EventDetail( EventRegistration.ScheduledByEventRegistration );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _scheduledByEvent;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _scheduledByEvent = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// The list loaders treat an empty list like an unloaded one. Because the field starts
			// as an empty list, the first read converts the registration's
			// ScheduledEventRegistrations. If that yields zero items, every later read converts
			// again. Setting an empty list or null likewise causes a reload on the next read while
			// a registration is present.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public List<EventDetail> ScheduledEvents {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ( _scheduledEvents == null || _scheduledEvents.Count == 0 ) && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			// Conversion goes through ConvertEventRegistrationArray, which builds a new
			// EventDetail for each entry, so each reload produces new instances.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_scheduledEvents = ConvertEventRegistrationArray( EventRegistration.ScheduledEventRegistrations );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _scheduledEvents;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _scheduledEvents = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Same empty-means-unloaded rule. Here the list returned by
			// EventRegistration.ValidationResults at load time is stored and returned directly,
			// without conversion or copying.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public List<ValidationResult> ValidationResults {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "get {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( ( _validationResults == null || _validationResults.Count == 0 ) && EventRegistration != null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "_validationResults = EventRegistration.ValidationResults;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return _validationResults;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "set { _validationResults = value; }" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "#endregion" );
			writer.WriteLine();
			#endregion
			#region EventDetail Loading
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Load EventDetail" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
			// Load passes the same id to EventRegistration.Load and wraps the result. A null
			// result gives null rather than an empty EventDetail, so callers must check for null.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public static EventDetail Load( int id ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var eventRegistration = EventRegistration.Load( id );" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( eventRegistration == null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return null;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return new EventDetail( eventRegistration );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Creates a list of EventDetail from a list of EventRegistrations" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
			// Maps each registration through ConvertEventRegistration with LINQ Select, keeping
			// order and count. A null entry in the input becomes a null entry in the output.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public static List<EventDetail> ConvertEventRegistrationArray( List<EventRegistration> eventRegistrations ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return eventRegistrations.Select( ConvertEventRegistration ).ToList();" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Creates a EventDetail from a EventRegistrations" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
			// Null-tolerant wrapper around the parameterised constructor. It is passed as the
			// method group in ConvertEventRegistrationArray, so it must keep its single-parameter
			// signature.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public static EventDetail ConvertEventRegistration( EventRegistration eventRegistration ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( eventRegistration == null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return null;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return new EventDetail( eventRegistration );" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// Return EventRegistration" );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "///  " );
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "/// </summary>" );
			// Inverse of ConvertEventRegistration: returns the wrapped registration itself. The
			// result is null for a null argument and for an EventDetail built with the
			// parameterless constructor.
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public static EventRegistration ConvertToEventRegistration( EventDetail eventDetail ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( eventDetail == null ) {" );
			sourceCodeContextClone.IncreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return null;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return eventDetail.EventRegistration;" );
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			// Closes the generated class. This DecreaseTab pairs with the IncreaseTab made after
			// the class declaration line.
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
			#endregion
			// Pairs with the IncreaseTab after the namespace line, returning the indentation to
			// its starting amount before the namespace's closing brace is written.
			sourceCodeContextClone.DecreaseTab();
			writer.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" ); //namespace

			// Returns the accumulated text. Nothing has been written to disk yet; OutputClass does
			// that next with this string.
			return writer.ToString();
		}
	}
}
