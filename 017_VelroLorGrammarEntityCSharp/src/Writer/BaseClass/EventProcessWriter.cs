/*
 * Generates the C# source of an `EventProcess` entity class for one project and writes it to that
 * project's Model folder. `OutputClass` builds the target path and hands it the text from
 * `GenerateSource`. `GenerateSource` writes the text line by line through small local helpers.
 * Each helper prefixes the current indentation of a working context, and `Indent`/`Outdent` raise
 * or lower that indentation. The order of the helper calls is the order of the emitted text, so
 * each `Indent` must be paired with an `Outdent` for the braces to line up. The emitted class
 * covers loading, history snapshots, process execution entry points, a spin lock around creating
 * process records, inputs XML building and equality.
 */
using System.Collections.Generic;
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	/// <summary>
	/// Stateless generator. `OutputClass` is its only public entry point and runs the whole
	/// generate-and-write sequence.
	/// </summary>
	public class EventProcessWriter {
		/// <summary>
		/// Builds the target path from the context's output path and project name, then writes the
		/// generated text with `FileWriter.Write`. For example, output path `C:\out` and project
		/// `Shop` give `C:\out\Library\Shop\Model\EventProcess.cs`. The separators are literal
		/// backslashes.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			SourceCodeContextBase baseContext = sourceCodeContext;
			var outputFilePath = string.Format( "{0}\\Library\\{1}\\Model\\EventProcess.cs", baseContext.OutputPath, baseContext.Project.ProjectName );
			var source = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFilePath, source );
		}
		
		/// <summary>
		/// Returns the full text of the generated file. Output goes to an in-memory `StringWriter`,
		/// and the caller decides where it is stored.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var writer = new StringWriter();
			SourceCodeContextBase originalContext = sourceCodeContext;
			// Every `Indent`/`Outdent` call below acts on the object returned by `CreateCopy`, not
			// on `sourceCodeContext`. `originalContext` is read only for the list of provided
			// qualified names.
			SourceCodeContextBase context = sourceCodeContext.CreateCopy();
			
			// Pads with `CurrentIndentationAmount` spaces, because `PadLeft` on an empty string
			// yields that many spaces. An amount of 8 prefixes eight spaces to the text.
			void Line( string text ) {
				writer.WriteLine( string.Empty.PadLeft( context.CurrentIndentationAmount ) + text );
			}
			
			// The padding is prepended to the format string itself, which is then passed to
			// `WriteLine` with the arguments. Literal braces in `format` must therefore be
			// doubled, as in the `namespace {0}.Model {{` call. `Line` passes braces through
			// untouched.
			void LineFormat( string format, params object[] args ) {
				writer.WriteLine( string.Empty.PadLeft( context.CurrentIndentationAmount ) + format, args );
			}
			
			// Writes a truly empty line with no indentation padding.
			void Blank() {
				writer.WriteLine();
			}
			
			void Indent() {
				context.IncreaseTab();
			}
			
			void Outdent() {
				context.DecreaseTab();
			}
			
			// Expects a signature that already ends with the opening brace. It emits a body that
			// throws `NotImplementedException`, the closing brace and a trailing blank line, so
			// callers add no blank line of their own.
			void NotImplementedMember( string signature ) {
				Line( signature );
				Indent();
				Line( "throw new NotImplementedException();" );
				Outdent();
				Line( "}" );
				Blank();
			}
			
			// `errorText` is spliced into a C# string literal that also serves as a format string,
			// so it must contain no quotes or braces. `errorArgument` is spliced in as a raw
			// expression. For example, ("Error retrieving process Id.", "processName") emits
			// `string.Format( "Error retrieving process Id. ({0})", processName )`, and the
			// original exception becomes the inner exception of the thrown `ApplicationException`.
			void GeneralCatch( string errorText, string errorArgument ) {
				Line( "catch ( Exception exception ) {" );
				Indent();
				Line( "var errorMessage = string.Format( \"" + errorText + " ({0})\", " + errorArgument + " );" );
				Line( "throw new ApplicationException( errorMessage, exception );" );
				Outdent();
				Line( "}" );
			}
			
			// Emits the catch chain shared by the execution methods. `ConcurrencyException` is
			// rethrown unchanged. `ValidationResultException` first calls `StoreOutputs` on the
			// named process variable, then rethrows. Everything else is wrapped by `GeneralCatch`.
			// The general catch must come last, because C# rejects a specific catch clause that
			// follows `catch ( Exception )`.
			void ProcessCatches( string processVariable, string errorText, string errorArgument ) {
				Line( "catch ( ConcurrencyException ) {" );
				Indent();
				Line( "throw;" );
				Outdent();
				Line( "}" );
				Line( "catch ( ValidationResultException ) {" );
				Indent();
				Line( processVariable + ".StoreOutputs();" );
				Line( "throw;" );
				Outdent();
				Line( "}" );
				GeneralCatch( errorText, errorArgument );
			}
			
			Line( "using System;" );
			Line( "using System.Collections;" );
			Line( "using System.Collections.Generic;" );
			Line( "using System.Linq;" );
			Line( "using System.Threading;" );
			Line( "using System.Xml.Serialization;" );
			Blank();
			Line( "using VelroLor.Core.Common.Model;" );
			Line( "using VelroLor.Core.CustomException;" );
			Line( "using VelroLor.Core.Model;" );
			Line( "using VelroLor.Core.Process;" );
			Line( "using VelroLor.Core.Repository;" );
			Line( "using VelroLor.Core.Utility;" );
			Line( "using VelroLor.Core.Event;" );
			Blank();
			// Both branches supply a `JsonIgnore` attribute, so the `[XmlIgnore, JsonIgnore]` line
			// emitted later compiles against whichever JSON library the target framework selects.
			Line( "#if NET472" );
			Indent();
			Line( "using Newtonsoft.Json;" );
			Outdent();
			Line( "#elif NET5_0" );
			Indent();
			Line( "using System.Text.Json.Serialization;" );
			Outdent();
			Line( "#endif" );
			Blank();
			
			// Seeded with the two core namespaces whose `Model` usings are already emitted above,
			// so they are not written again. The list also removes duplicates among the provided
			// names.
			var writtenNamespaces = new List<string> { "VelroLor.Core.Common", "VelroLor.Core" };
			foreach ( var qualifiedName in originalContext.Project.RenravelProvidedQualifiedNames ) {
				if ( !writtenNamespaces.Contains( qualifiedName.Namespace ) ) {
					// Writes straight to the writer, without the indentation padding that
					// `LineFormat` would add.
					writer.WriteLine( "using {0}.Model;", qualifiedName.Namespace );
					writtenNamespaces.Add( qualifiedName.Namespace );
				}
			}
			Blank();
			
			var projectName = context.Project.ProjectName;
			LineFormat( "using {0}.CustomException;", projectName );
			LineFormat( "using {0}.Factory;", projectName );
			LineFormat( "using {0}.Process;", projectName );
			LineFormat( "using {0}.Repository;", projectName );
			Blank();
			// The doubled brace is needed because `LineFormat` treats the text as a format string.
			LineFormat( "namespace {0}.Model {{", projectName );
			Indent();
			// Defines an alias named after the project, such as `ShopUser` for project `Shop`. The
			// alias points to the data-transfer type when the identity token's model type is
			// exactly "DataTransfer", and to the model type otherwise. The generated method
			// signatures refer to the user type only through this alias.
			if ( context.IdentityToken.ModelType == "DataTransfer" ) {
				LineFormat( "using {0}User = {1};", projectName, context.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName );
			}
			else {
				LineFormat( "using {0}User = {1};", projectName, context.IdentityToken.QualifiedName.ModelSpecificQualifiedName );
			}
			Blank();
			Line( "public class EventProcess : BaseEntity {" );
			Indent();
			Line( "public EventProcess() { }" );
			Blank();
			// Shared flag for the spin lock in `AcquireLock`/`ReleaseLock`: 0 means free and 1
			// means held. It is static, so every `EventProcess` caller in the same process
			// contends for one lock.
			Line( "private static int _isLockAcquired;" );
			Line( "public int Id { get; set; }" );
			Line( "public string Name { get; set; }" );
			Line( "public string DisplayName { get; set; }" );
			Line( "public string Tags { get; set; }" );
			Line( "public int? ExecutionPriority { get; set; }" );
			Line( "public string InputView { get; set; }" );
			Line( "public string ResultView { get; set; }" );
			Blank();
			// `AddVaribleToInputsXml` calls this on any `BaseEntity`. A result of 0 makes it
			// serialize the entity by its `ToString` instead of by key.
			Line( "public override int GetPrimaryKeyIdValue() {" );
			Indent();
			Line( "return Id;" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "internal override BaseEntity PopulateInstance( int entityId ) {" );
			Indent();
			Line( "return Load( entityId );" );
			Outdent();
			Line( "}" );
			Blank();
			NotImplementedMember( "internal override BaseEntity PopulateInstance( string entityObjectId ) {" );
			// An id of 0 returns null without touching the repository. Otherwise the found record
			// takes its history snapshot immediately through `RefreshHistory`.
			Line( "public static EventProcess Load( int eventProcessId ) {" );
			Indent();
			Line( "if ( eventProcessId == 0 ) {" );
			Indent();
			Line( "return null;" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			Line( "var eventProcess = EventProcessRepository.Find( eventProcessId );" );
			Line( "eventProcess.RefreshHistory();" );
			Line( "return eventProcess;" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "public static IQueryable<EventProcess> QueryAll() {" );
			Indent();
			Line( "return EventProcessRepository.QueryAll();" );
			Outdent();
			Line( "}" );
			Blank();
			// The cast throws `InvalidCastException` when the registration passed in is not an
			// `EventRegistration`.
			Line( "public override void Store( ALDENOREventRegistration aldeNorEventRegistration ) {" );
			Indent();
			Line( "var eventRegistration = ( EventRegistration ) aldeNorEventRegistration;" );
			Line( "EventProcessRepository.StoreEventProcess( this, eventRegistration );" );
			Outdent();
			Line( "}" );
			Blank();
			// Always reads as null and ignores assignment. It is excluded from both XML and JSON
			// serialization.
			Line( "[XmlIgnore, JsonIgnore]" );
			Line( "public override List<EventRegistration> EventRegistrations {" );
			Indent();
			Line( "get { return null; }" );
			Line( "set { }" );
			Outdent();
			Line( "}" );
			Blank();
			NotImplementedMember( "public override string GetTypeName() {" );
			NotImplementedMember( "internal override void Delete( EventRegistration eventRegistration ) {" );
			NotImplementedMember( "public override void RestoreVersion( int versionId, EventRegistration eventRegistration ) {" );
			NotImplementedMember( "internal override void ReverseInsertChanges( int eventId, EventRegistration eventRegistration ) {" );
			NotImplementedMember( "internal override void ReverseUpdateChanges( int eventId, EventRegistration eventRegistration ) {" );
			NotImplementedMember( "internal override void ReverseDeleteChanges( int eventId, EventRegistration eventRegistration ) {" );
			Line( "#region Attribute List Support" );
			Blank();
			Line( "protected override List<EntityAttribute> BuildAttributeList() {" );
			Indent();
			Line( "return new List<EntityAttribute> {" );
			Indent();
			Line( "EntityAttribute.CreateAttribute( \"Name\", Name )," );
			Line( "EntityAttribute.CreateAttribute( \"Id\", Id )" );
			Outdent();
			Line( "};" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "#endregion" );
			Blank();
			Line( "#region History Support" );
			Blank();
			// Starts true. `RefreshHistory` snapshots the entity only on its first call, so later
			// calls keep the state captured first, for example the state right after `Load`.
			Line( "private bool _canOverwriteHistory = true;" );
			Line( "private EventProcessHistory _eventProcessHistory;" );
			Line( "private List<EventProcessHistory> _eventProcessHistories;" );
			Blank();
			Line( "public override void RefreshHistory() {" );
			Indent();
			Line( "if ( _canOverwriteHistory ) {" );
			Indent();
			Line( "_eventProcessHistory = new EventProcessHistory( this );" );
			Line( "_canOverwriteHistory = false;" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Blank();
			// Always replaces the snapshot, whatever `_canOverwriteHistory` holds. An unsaved
			// entity (`Id` 0) gets version 1. Otherwise the version is one more than the number of
			// stored history rows with this `Id`, so 3 existing rows give version 4. The change is
			// also recorded as an impacted table on the registration.
			Line( "internal override void AddHistory( string operation, EventRegistration eventRegistration ) {" );
			Indent();
			Line( "_eventProcessHistory = new EventProcessHistory( this );" );
			Line( "_eventProcessHistory.Operation = operation;" );
			Line( "if ( Id == 0 ) {" );
			Indent();
			Line( "_eventProcessHistory.Version = 1;" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			Line( "_eventProcessHistory.Version = EventProcessHistory.QueryAll().Count( eventProcessHistory => eventProcessHistory.Id == Id ) + 1;" );
			Outdent();
			Line( "}" );
			Line( "_eventProcessHistory.EventRegistration = eventRegistration;" );
			Line( "eventRegistration.EventInformation.AddImpactedTable( \"EventProcess\", typeof( EventProcess ).FullName, operation );" );
			Outdent();
			Line( "}" );
			Blank();
			// Relies on `RefreshHistory` or `AddHistory` having set `_eventProcessHistory` first.
			// Otherwise the first line dereferences null.
			Line( "public override void PrepareHistoryForStore() {" );
			Indent();
			Line( "_eventProcessHistory.Id = Id;" );
			Line( "_eventProcessHistory.TimeStamp = TimeStamp;" );
			Line( "_eventProcessHistory.PrepareForStore( EventRegistration );" );
			Outdent();
			Line( "}" );
			Blank();
			NotImplementedMember( "internal override int GetLastEventRegistrationId( int eventRegistrationId, int currentEventRegistrationId ) {" );
			NotImplementedMember( "internal override int GetNextEventRegistrationId( int eventRegistrationId, int currentEventRegistrationId ) {" );
			// Loads lazily while the cached list is null or empty and the repository allows
			// queries. An empty result, or an empty list assigned through the setter, is therefore
			// queried again on every get.
			Line( "public List<EventProcessHistory> BusinessProcessHistories {" );
			Indent();
			Line( "get {" );
			Indent();
			Line( "if ( ( _eventProcessHistories == null || _eventProcessHistories.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {" );
			Indent();
			Line( "LoadBusinessProcessHistories();" );
			Outdent();
			Line( "}" );
			Line( "return _eventProcessHistories;" );
			Outdent();
			Line( "}" );
			Line( "set { _eventProcessHistories = value; }" );
			Outdent();
			Line( "}" );
			Blank();
			// An unsaved entity (`Id` 0) gets an empty list without querying. Otherwise the
			// history rows are matched on this `Id`.
			Line( "private void LoadBusinessProcessHistories() {" );
			Indent();
			Line( "if ( Id == 0 ) {" );
			Indent();
			Line( "_eventProcessHistories = new List<EventProcessHistory>();" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			Line( "_eventProcessHistories = EventProcessHistory.QueryAll().Where( eventProcessHistory => eventProcessHistory.Id == Id ).ToList();" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Blank();
			NotImplementedMember( "public override List<PropertyChangeDetail> GetPropertyChanges( string propertyName ) {" );
			NotImplementedMember( "public override BaseEntity Clone( BaseEntity newEntity, CloneManager cloneManager ) {" );
			NotImplementedMember( "public override BaseEntity UpdateClone( BaseEntity originalEntity, CloneManager cloneManager ) {" );
			NotImplementedMember( "internal override BaseEntity CreateNewCloneInstance() {" );
			Line( "#endregion" );
			Blank();
			Line( "#region Execution/ Scheduling Support" );
			Blank();
			
			// The view process is created before the `try`, so a failure in
			// `ProcessFactory.CreateViewProcess` escapes unwrapped. The steps inside run in order:
			// create and insert a registration, initialize the inputs, carry over the
			// registration's overridden error validations, process, then store the outputs.
			LineFormat( "public static VelroLorProcess ExecuteUnregisteredViewEvent( string processName, {0}User executingUser, NameValuePairInputCollection inputCollection ) {{", projectName );
			Indent();
			Line( "var viewProcess = ProcessFactory.CreateViewProcess( processName );" );
			Line( "try {" );
			Indent();
			Line( "var eventRegistration = CreateEventEntryForExecution( processName, executingUser, inputCollection );" );
			Blank();
			Line( "// Initialize the Process InputsPro" );
			Line( "viewProcess.InitializeInputs( inputCollection, eventRegistration );" );
			Line( "viewProcess.OverriddenValidations = eventRegistration.ValidationResults.FindAll( validation => validation.IsError && validation.IsOverridden );" );
			Blank();
			Line( "// Execute the process" );
			Line( "viewProcess.StartProcessing();" );
			Blank();
			Line( "// Store the process outputs" );
			Line( "viewProcess.StoreOutputs();" );
			Blank();
			Line( "return viewProcess;" );
			Outdent();
			Line( "}" );
			ProcessCatches( "viewProcess", "Error executing unregistered view event.", "processName" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Same sequence as the view variant, but it creates a business process with
			// `ProcessFactory.CreateProcess` and uses its own error text.
			LineFormat( "public static VelroLorProcess ExecuteUnregistered( string processName, {0}User executingUser, NameValuePairInputCollection inputCollection ) {{", projectName );
			Indent();
			Line( "var businessProcess = ProcessFactory.CreateProcess( processName );" );
			Line( "try {" );
			Indent();
			Line( "var eventRegistration = CreateEventEntryForExecution( processName, executingUser, inputCollection );" );
			Blank();
			Line( "// Instantiate the process & Initialize the Process Inputs" );
			Line( "businessProcess.InitializeInputs( inputCollection, eventRegistration );" );
			Line( "businessProcess.OverriddenValidations = eventRegistration.ValidationResults.FindAll( validation => validation.IsError && validation.IsOverridden );" );
			Blank();
			Line( "// Execute the process" );
			Line( "businessProcess.StartProcessing();" );
			Blank();
			Line( "// Store the process outputs" );
			Line( "businessProcess.StoreOutputs();" );
			Blank();
			Line( "return businessProcess;" );
			Outdent();
			Line( "}" );
			ProcessCatches( "businessProcess", "Error executing unregistered business event.", "processName" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Chains into the three-argument overload with no inputs. That overload builds a
			// registration whose `InputsXml` is null.
			LineFormat( "public static VelroLorProcess ExecuteImmediate( string processName, {0}User executingUser ) {{", projectName );
			Indent();
			Line( "return ExecuteImmediate( processName, executingUser, null );" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Creates and inserts the registration here, then delegates the execution to the
			// overload that takes a registration.
			LineFormat( "public static VelroLorProcess ExecuteImmediate( string processName, {0}User executingUser, NameValuePairInputCollection inputCollection ) {{", projectName );
			Indent();
			Line( "var eventRegistration = CreateEventEntryForExecution( processName, executingUser, inputCollection );" );
			Blank();
			Line( "return ExecuteImmediate( processName, eventRegistration, inputCollection );" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Uses the registration supplied by the caller as is and inserts no new one.
			Line( "public static VelroLorProcess ExecuteImmediate( string processName, EventRegistration eventRegistration, NameValuePairInputCollection inputCollection ) {" );
			Indent();
			Line( "var businessProcess = ProcessFactory.CreateProcess( processName );" );
			Line( "try {" );
			Indent();
			Line( "// Instantiate the process & Initialize the Process Inputs" );
			Line( "businessProcess.InitializeInputs( inputCollection, eventRegistration );" );
			Line( "businessProcess.OverriddenValidations = eventRegistration.ValidationResults.FindAll( validation => validation.IsError && validation.IsOverridden );" );
			Blank();
			Line( "// Execute the process" );
			Line( "businessProcess.StartProcessing();" );
			Blank();
			Line( "// Store the process outputs" );
			Line( "businessProcess.StoreOutputs();" );
			Blank();
			Line( "// Return the process" );
			Line( "return businessProcess;" );
			Outdent();
			Line( "}" );
			ProcessCatches( "businessProcess", "Error executing immediate business event.", "processName" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Loads the registration by id and delegates to the overload that takes a
			// registration.
			LineFormat( "public static VelroLorProcess ExecuteScheduled( int eventRegistrationId, {0}User executingUser ) {{", projectName );
			Indent();
			Line( "// Load & Execute the scheduled Event" );
			Line( "var eventRegistration = EventRegistration.Load( eventRegistrationId );" );
			Line( "return ExecuteScheduled( eventRegistration, executingUser );" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Name of the user property written as the user id. For example, "UserId" makes the
			// generated code read `executingUser.UserId`.
			var userIdentifier = context.IdentityToken.UniqueIdentifier;
			// A null user falls back to the system identity user. When the registration names both
			// an entity and an object id, that entity is loaded and its back-dating reversal runs
			// before the process is created. This happens outside the `try`, so failures there are
			// not wrapped. The inputs come from the stored `InputsXml` rather than from a
			// collection.
			LineFormat( "public static VelroLorProcess ExecuteScheduled( EventRegistration eventRegistration, {0}User executingUser ) {{", projectName );
			Indent();
			Line( "if ( executingUser == null ) {" );
			Indent();
			LineFormat( "executingUser = {0}User.LoadSystemIdentityUser();", projectName );
			Outdent();
			Line( "}" );
			Line( "// If the pending Event is an \"Entity\" event, then guard against \"out-of-order\" execution" );
			Line( "if ( eventRegistration.EventInformation.EntityName != null && eventRegistration.EventInformation.EntityObjectId != null ) {" );
			Indent();
			Line( "var populatedInstance = EntityFactory.CreatePopulatedEntity( eventRegistration.EventInformation.EntityName, eventRegistration.EventInformation.EntityObjectId );" );
			Line( "populatedInstance.ProcessBackDatingReversal( eventRegistration, executingUser );" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "// Execute the pending Event" );
			// `Line` does not format its text, so the `{0}` here reaches the generated code as is.
			// Switching this call to `LineFormat` would turn it into a placeholder of the
			// generator's own format string.
			Line( "var businessProcess = ProcessFactory.CreateProcess( string.Format( \"{0}\", eventRegistration.EventProcess.Name ) );" );
			Line( "try {" );
			Indent();
			Line( "// Update the Event's ExecutedDate & ExecutionStartTime" );
			Line( "eventRegistration.ExecutedDate = SystemDate.DateWithoutTime;" );
			Line( "eventRegistration.ExecutionStartTime = DateTime.Now;" );
			Line( "eventRegistration.ExecutedByUser = executingUser;" );
			LineFormat( "eventRegistration.ExecutedByUserId = executingUser.{0};", userIdentifier );
			Blank();
			Line( "// Instantiate the process & Initialize the Process Inputs" );
			Line( "businessProcess.InitializeInputs( eventRegistration.InputsXml, eventRegistration );" );
			Line( "businessProcess.OverriddenValidations = eventRegistration.ValidationResults.FindAll( validation => validation.IsError && validation.IsOverridden );" );
			Blank();
			Line( "// Execute the process" );
			Line( "businessProcess.StartProcessing();" );
			Blank();
			Line( "// Store the process outputs" );
			Line( "businessProcess.StoreOutputs();" );
			Blank();
			Line( "// Return the process" );
			Line( "return businessProcess;" );
			Outdent();
			Line( "}" );
			ProcessCatches( "businessProcess", "Error executing scheduled business event.", "eventRegistration.EventProcess.Name" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Looks the process up by name. A missing name creates the record through
			// `CreateBusinessProcess`, and more than one match makes `SingleOrDefault` throw,
			// which ends up wrapped by the general catch. The record's history is snapshotted
			// before its `Id` is returned.
			Line( "public static int GetBusinessProcessId( string processName ) {" );
			Indent();
			Line( "try {" );
			Indent();
			Line( "var persistedEventProcess = QueryAll().SingleOrDefault( eventProcess => eventProcess.Name == processName );" );
			Blank();
			Line( "if ( persistedEventProcess == null ) {" );
			Indent();
			Line( "persistedEventProcess = CreateBusinessProcess( processName );" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "persistedEventProcess.RefreshHistory();" );
			Line( "return persistedEventProcess.Id;" );
			Outdent();
			Line( "}" );
			GeneralCatch( "Error retrieving process Id.", "processName" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Checks for the name again after taking the lock, so two threads that both missed in
			// `GetBusinessProcessId` create only one record. A new record is stored under a
			// registration inserted with no process id, because none exists yet, and attributed to
			// the system identity user. That registration is then reloaded and marked complete.
			// The `finally` releases the lock on every exit path.
			Line( "public static EventProcess CreateBusinessProcess( string processName ) {" );
			Indent();
			Line( "try {" );
			Indent();
			Line( "AcquireLock();" );
			Blank();
			Line( "// Check if another thread created the EventProcess while waiting" );
			Line( "var persistedEventProcess = QueryAll().SingleOrDefault( eventProcess => eventProcess.Name == processName );" );
			Blank();
			Line( "if ( persistedEventProcess == null ) {" );
			Indent();
			Line( "persistedEventProcess = new EventProcess {" );
			Indent();
			Line( "Name = processName" );
			Outdent();
			Line( "};" );
			Blank();
			LineFormat( "var defaultIdentityUser = {0}User.LoadSystemIdentityUser();", projectName );
			Line( "var eventRegistration = EventRegistration.Insert( new EventRegistration {" );
			Indent();
			Line( "EffectiveDate = SystemDate.DateWithoutTime," );
			Line( "ExecutedDate = SystemDate.DateWithoutTime," );
			Line( "ExecutionStartTime = DateTime.Now," );
			Line( "EventProcessId = null," );
			LineFormat( "AddedByUserId = defaultIdentityUser.{0},", userIdentifier );
			LineFormat( "ExecutedByUserId = defaultIdentityUser.{0}", userIdentifier );
			Outdent();
			Line( "} );" );
			Blank();
			Line( "persistedEventProcess.Store( eventRegistration );" );
			Blank();
			Line( "// Update the EventRegistration to reflect successful completion" );
			Line( "eventRegistration = EventRegistration.Load( eventRegistration.EventRegistrationId );" );
			Line( "eventRegistration.MarkAsComplete();" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "return persistedEventProcess;" );
			Outdent();
			Line( "}" );
			GeneralCatch( "Error creating event process.", "processName" );
			Line( "finally {" );
			Indent();
			Line( "ReleaseLock();" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Blank();
			
			Line( "/// <summary>" );
			Line( "///" );
			Line( "/// Pauses execution until a lock has been acquired" );
			Line( "///" );
			Line( "/// </summary>" );
			// `CompareExchange` sets the flag to 1 only when it is 0 and returns the previous
			// value. The loop ends only when the previous value was 0, meaning this caller took
			// the lock. The lock is not reentrant: a second call from the thread that holds it
			// spins forever.
			Line( "private static void AcquireLock() {" );
			Indent();
			Line( "while ( Interlocked.CompareExchange( ref _isLockAcquired, 1, 0 ) != 0 ) {" );
			Indent();
			Line( "Thread.SpinWait( 1 );" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "/// <summary>" );
			Line( "///" );
			Line( "/// Releases the lock acquired via the AcquireLock method" );
			Line( "///" );
			Line( "/// </summary>" );
			// A plain write of 0. It must be called only by the holder, because any call frees the
			// lock for the next spinner.
			Line( "private static void ReleaseLock() {" );
			Indent();
			Line( "_isLockAcquired = 0;" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Null or empty input yields null rather than "<Inputs></Inputs>". For example, {A: 5,
			// B: [x, y]} gives "<Inputs><A>5</A><B>xy</B></Inputs>". List items are written with
			// no tag of their own, and values are written through their ToString, text values with
			// their markup characters escaped.
			Line( "public static string BuildInputsXml( NameValuePairInputCollection inputCollection ) {" );
			Indent();
			Line( "if ( inputCollection == null || inputCollection.Count <= 0 ) {" );
			Indent();
			Line( "return null;" );
			Outdent();
			Line( "}" );
			Line( "var inputsXml = \"<Inputs>\";" );
			// A top-level entry whose value is null writes nothing, not even its tag, because
			// `AddVaribleToInputsXml` returns the text unchanged for null. Null list items are
			// skipped in the same way, while the list's own tags are still written.
			Line( "foreach ( var inputVariable in inputCollection ) {" );
			Indent();
			Line( "if ( inputVariable.Value is IList ) {" );
			Indent();
			Line( "var list = ( IList ) inputVariable.Value;" );
			Line( "inputsXml = string.Format( \"{0}<{1}>\", inputsXml, inputVariable.Key );" );
			Line( "foreach ( var item in list ) {" );
			Indent();
			Line( "inputsXml = AddVaribleToInputsXml( null, item, inputsXml );" );
			Outdent();
			Line( "}" );
			Line( "inputsXml = string.Format( \"{0}</{1}>\", inputsXml, inputVariable.Key );" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			Line( "inputsXml = AddVaribleToInputsXml( inputVariable.Key, inputVariable.Value, inputsXml );" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Line( "return String.Format( \"{0}</Inputs>\", inputsXml );" );
			Outdent();
			Line( "}" );
			Blank();
			
			// Appends one value to the text built so far and returns the result. A null or empty
			// name leaves the value untagged, which is how list items get no tag. Entity values
			// are bracketed by `StartSerialize`/`EndSerialize`.
			Line( "private static string AddVaribleToInputsXml( string variableName, object variableValue, string inputsXml ) {" );
			Indent();
			Line( "if ( variableValue != null ) {" );
			Indent();
			Line( "var openingTag = string.Empty;" );
			Line( "var closingTag = string.Empty;" );
			Line( "if ( !string.IsNullOrEmpty( variableName ) ) {" );
			Indent();
			Line( "openingTag = string.Format( \"<{0}>\", variableName );" );
			Line( "closingTag = string.Format( \"</{0}>\", variableName );" );
			Outdent();
			Line( "}" );
			Line( "if ( variableValue is BaseEntity ) {" );
			Indent();
			Line( "var baseEntityInstance = ( BaseEntity ) variableValue;" );
			Line( "var primaryKeyIdValue = baseEntityInstance.GetPrimaryKeyIdValue();" );
			Line( "// Added to flag start of serialization" );
			Line( "baseEntityInstance.StartSerialize();" );
			Line( "if ( primaryKeyIdValue == 0 ) {" );
			Indent();
			Line( "inputsXml = string.Format( \"{0}{1}{2}{3}\", inputsXml, openingTag, variableValue, closingTag );" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			Line( "var entityTypeName = baseEntityInstance.GetType().Name;" );
			Line( "var objectId = baseEntityInstance.ObjectId;" );
			// For example, a saved `Customer` with primary key 7 under the name `Buyer` gives
			// `<Buyer><Customer><Id>7</Id><ObjectId>…</ObjectId></Customer></Buyer>`, using the
			// runtime type name.
			Line( "inputsXml = string.Format( \"{0}{1}<{2}><Id>{3}</Id><ObjectId>{4}</ObjectId></{2}>{5}\", inputsXml, openingTag, entityTypeName, primaryKeyIdValue, objectId, closingTag );" );
			Outdent();
			Line( "}" );
			Line( "// Added to flag end of serialization" );
			Line( "baseEntityInstance.EndSerialize();" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			// Only string values have their markup characters escaped. Other values are written
			// through their formatted text, unescaped.
			Line( "inputsXml = String.Format( \"{0}{1}{2}{3}\", inputsXml, openingTag, variableValue is string ? System.Security.SecurityElement.Escape( ( string ) variableValue ) : variableValue, closingTag );" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			Line( "return inputsXml;" );
			Outdent();
			Line( "}" );
			Blank();
			
			// These two public overloads fix either the process name or the effective date and
			// pass null for the other.
			LineFormat( "public static EventRegistration CreateEventEntryForExecution( string processName, {0}User executingUser, NameValuePairInputCollection inputCollection ) {{", projectName );
			Indent();
			Line( "return CreateEventEntryForExecution( processName, null, executingUser, inputCollection );" );
			Outdent();
			Line( "}" );
			Blank();
			LineFormat( "public static EventRegistration CreateEventEntryForExecution( DateTime? effectiveDate, {0}User executingUser, NameValuePairInputCollection inputCollection ) {{", projectName );
			Indent();
			Line( "return CreateEventEntryForExecution( null, effectiveDate, executingUser, inputCollection );" );
			Outdent();
			Line( "}" );
			Blank();
			// A null effective date becomes today's date without time. A null process name leaves
			// `EventProcessId` null and skips the lookup. Otherwise `GetBusinessProcessId` may
			// create the process record as a side effect. A null user becomes the system identity
			// user, whose identifier then fills both the added-by and executed-by user ids.
			LineFormat( "private static EventRegistration CreateEventEntryForExecution( string processName, DateTime? effectiveDate, {0}User executingUser, NameValuePairInputCollection inputCollection ) {{", projectName );
			Indent();
			Line( "if( effectiveDate == null ) {" );
			Indent();
			Line( "effectiveDate = SystemDate.DateWithoutTime;" );
			Outdent();
			Line( "}" );
			Line( "int? processId;" );
			Line( "if( processName == null ) {" );
			Indent();
			Line( "processId = null;" );
			Outdent();
			Line( "}" );
			Line( "else {" );
			Indent();
			Line( "processId = GetBusinessProcessId( processName );" );
			Outdent();
			Line( "}" );
			Line( "if( executingUser == null ) {" );
			Indent();
			LineFormat( "executingUser = {0}User.LoadSystemIdentityUser();", projectName );
			Outdent();
			Line( "}" );
			Line( "return EventRegistration.Insert( new EventRegistration {" );
			Indent();
			Line( "EffectiveDate = effectiveDate.GetValueOrDefault()," );
			Line( "ExecutedDate = SystemDate.DateWithoutTime," );
			Line( "ExecutionStartTime = DateTime.Now," );
			Line( "EventProcessId = processId," );
			Line( "InputsXml = BuildInputsXml( inputCollection )," );
			LineFormat( "AddedByUserId = executingUser.{0},", userIdentifier );
			LineFormat( "ExecutedByUserId = executingUser.{0},", userIdentifier );
			Outdent();
			Line( "} );" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "#endregion" );
			Blank();
			
			Line( "#region IEquatable Implementation" );
			Blank();
			// The `as` cast yields null for any other entity type, so the typed overload returns
			// false for it.
			Line( "public override bool Equals( ALDENOREntity other ) {" );
			Indent();
			Line( "return Equals( other as EventProcess );" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "public bool Equals( EventProcess otherEventProcess ) {" );
			Indent();
			// Since `&&` binds tighter than `||`, the expression is: same reference, or (other is
			// non-null and (same `Id` or same `ObjectId`)). For example, two distinct instances
			// that both have `Id` 0 compare equal through the `Id` test.
			Line( "return ReferenceEquals( this, otherEventProcess ) ||" );
			Line( "!ReferenceEquals( otherEventProcess, null ) && ( Id == otherEventProcess.Id ||" );
			Line( "ObjectId == otherEventProcess.ObjectId );" );
			Outdent();
			Line( "}" );
			Blank();
			Line( "#endregion" );
			Outdent();
			Line( "}" );
			Outdent();
			Line( "}" );
			// Returns the whole generated file as a single string.
			return writer.ToString();
		}
	}
}
