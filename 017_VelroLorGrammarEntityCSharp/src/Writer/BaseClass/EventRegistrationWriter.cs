/*
 * Generates the C# source of an EventRegistration model class for one target project and writes it
 * to that project's Model folder under the output path. OutputClass computes the file path, asks
 * GenerateSource for the text and hands both to FileWriter.Write. GenerateSource appends every
 * line to a single StringWriter and prefixes each with spaces taken from the writer context's
 * CurrentIndentationAmount, which IncreaseTab and DecreaseTab move as blocks open and close, so
 * the statements must run in the order the generated file reads. The context supplies every
 * variable part: the project name in usings, aliases and a local variable name, the model type
 * that picks the User alias target, the identifier type that picks string or int? user ids, and
 * the identity property name used when copying a user's id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq; 

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    /// <summary>
    /// Holds no state of its own. Both methods are static, and all generation state, including the
    /// running indentation, lives in the SourceCodeContext passed in or in the context obtained
    /// from it.
    /// </summary>
    public class EventRegistrationWriter {
        /// <summary>
        /// Entry point for this generated file. The path is computed first, the whole class text is
        /// produced in memory, and only the finished string is passed to FileWriter.Write, so
        /// nothing is written if generation throws part way through.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The verbatim interpolated string keeps each backslash literal. Example: OutputPath
            // C:\gen and ProjectName Ledger give C:\gen\Library\Ledger\Model\EventRegistration.cs.
            var fileName = $@"{sourceCodeContext.OutputPath}\Library\{sourceCodeContext.Project.ProjectName}\Model\EventRegistration.cs";
            var output = GenerateSource( sourceCodeContext );
            FileWriter.Write( fileName, output );
        }
        /// <summary>
        /// Returns the complete generated file as one string. Each emitted line reads
        /// CurrentIndentationAmount at the moment it is written, so moving a single IncreaseTab or
        /// DecreaseTab shifts the indentation of every later line, and an unmatched pair leaves the
        /// closing class and namespace braces out of line with their openers.
        /// </summary>
        static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var output = new StringWriter();

            // Every IncreaseTab and DecreaseTab in this method acts on the context returned here,
            // and every PadLeft reads its amount from this same object, so indentation is tracked
            // in one place for the whole file.
            var baseModelWriterContext = sourceCodeContext.CreateCopy();

            // "".PadLeft(n) produces a string of n spaces, which is how each line gets its
            // indentation. These first usings cover framework types the generated class needs, for
            // example TransactionScope in ReverseEvent, XmlIgnore on the lazy properties and the
            // LINQ operators in the queries.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using System;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using System.Linq;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using System.Transactions;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
            output.WriteLine();

            // These core usings are fixed and written for every project, unlike the
            // project-specific block further down whose names are built from ProjectName.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            output.WriteLine();

            // The two conditional-compilation branches let the generated file build for either
            // target. Both Newtonsoft.Json and System.Text.Json.Serialization provide a JsonIgnore
            // attribute, which the [XmlIgnore, JsonIgnore] lines later in the class rely on.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#if NET472" );
            // The tab raised here only indents the using beneath its directive; the DecreaseTab
            // right after it restores the level so #elif and #endif align with #if.
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#elif NET5_0" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#endif" );
            output.WriteLine();

            // The list is seeded with VelroLor.Core.Common, so that namespace never gets a Model
            // using. Each other namespace is emitted once, however many qualified names share it.
            var writtenNameSpaces = new List<string> {"VelroLor.Core.Common"};
            foreach ( var qualifiedName in baseModelWriterContext.Project.RenravelProvidedQualifiedNames ) {
                if ( !writtenNameSpaces.Contains( qualifiedName.Namespace ) ) {
                    // This WriteLine has no PadLeft prefix, so these lines start at column zero.
                    // Example: qualified names in namespaces A.B, A.B and C, in that order, give
                    // using A.B.Model; and then using C.Model;, in first-seen order.
                    output.WriteLine( "using {0}.Model;", qualifiedName.Namespace );
                    writtenNameSpaces.Add( qualifiedName.Namespace );
                }
            }

            output.WriteLine();
            // Project-specific usings with ProjectName substituted for {0}; for a project named
            // Ledger the first line becomes using Ledger.CustomException;.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using {0}.CustomException;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using {0}.Factory;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using {0}.Repository;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using {0}.Utility;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( );
            // Lines written with format arguments pass through composite formatting, so a literal
            // brace in them must be doubled: {{ here emits a single {. Lines written without
            // arguments are emitted as is, which is why the class header writes a single brace and
            // why the generated string.Format calls keep their {0} placeholders.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "namespace {0}.Model {{", baseModelWriterContext.Project.ProjectName);
            baseModelWriterContext.IncreaseTab( );

            // Defines an alias named after the project, for example LedgerUser, which every later
            // user-typed field, property and parameter refers to. Only the exact, case-sensitive
            // ModelType value "DataTransfer" points it at the data-transfer qualified name; any
            // other value takes the model-specific one.
            if( baseModelWriterContext.IdentityToken.ModelType == "DataTransfer" ) {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using {0}User = {1};", baseModelWriterContext.Project.ProjectName, baseModelWriterContext.IdentityToken.QualifiedName.DataTransferSpecificQualifiedName );
            }
            else {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using {0}User = {1};", baseModelWriterContext.Project.ProjectName, baseModelWriterContext.IdentityToken.QualifiedName.ModelSpecificQualifiedName );
            }

            output.WriteLine();
            // Written without format arguments, so its single brace is emitted literally.
            // EventRegistrationId, InputsXml, EventInformation, EventProcessId and the other
            // columns read by the generated members are not emitted here, so they have to come
            // from the base class.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public class EventRegistration : ALDENOREventRegistration {" );
            baseModelWriterContext.IncreaseTab( );

            // Only the exact value "Text" yields string user ids; every other value yields int?
            // ids. Each user lazy-load getter below repeats this same test to choose between an
            // IsNullOrEmpty check and a GetValueOrDefault() != 0 check, so the property types and
            // those checks must change together.
            if( baseModelWriterContext.IdentityToken.UniqueIdentifierType == "Text" ) {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public string AddedByUserId { get; set; }" );
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public string ModifiedByUserId { get; set; }" );
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public string ExecutedByUserId { get; set; }" );
            }
            else {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public int? AddedByUserId { get; set; }" );
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public int? ModifiedByUserId { get; set; }" );
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public int? ExecutedByUserId { get; set; }" );
            }
            
            output.WriteLine();
            // New instances start with empty, non-null lists. Because the lazy getters reload when
            // a list is null or empty, a stored registration that still holds this empty list
            // queries the repository on its first read.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration() {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_scheduledEventRegistrations = new List<EventRegistration>();" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_validationResults = new List<ValidationResult>();" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // The emitted Load returns null for id 0 without calling the repository, returns null
            // when Find finds no row, and otherwise calls RestoreEventInformation before
            // returning. Every lazy property and ReverseEvent path that goes through Load
            // therefore receives an instance on which that call has already run.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static EventRegistration Load( int eventRegistrationId ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( eventRegistrationId == 0 ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var eventRegistration = EventRegistrationRepository.Find( eventRegistrationId );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if( eventRegistration == null ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "eventRegistration.RestoreEventInformation();" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return eventRegistration;" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // QueryAll is the base for the reverse lookups, the orphan search and IsReversible. It
            // passes the repository's IQueryable through unchanged, so the Where, Any and
            // FirstOrDefault calls composed on it later are evaluated by that query provider.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static IQueryable<EventRegistration> QueryAll() {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return EventRegistrationRepository.FindAll();" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Insert, Update and Delete are static pass-throughs to the repository. ReverseEvent
            // keeps Insert's return value instead of the object it passed in, so whatever instance
            // the repository hands back is the one used afterwards.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static EventRegistration Insert( EventRegistration eventRegistration ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return EventRegistrationRepository.InsertEventRegistration( eventRegistration );" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static EventRegistration Update( EventRegistration eventRegistration ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return EventRegistrationRepository.UpdateEventRegistration( eventRegistration );" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // ReverseEvent calls Delete only after setting DeletedByEventRegistrationId on the
            // orphan, so the repository receives the already marked instance.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static void Delete( EventRegistration eventRegistration ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EventRegistrationRepository.RemoveEventRegistration( eventRegistration );" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // The emitted test depends only on the character count of EventInformationXml compared
            // with a fixed length. Anything that changes the serialized size of that XML therefore
            // changes the answer, even if its content means the same.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public bool HasAttachedEntity() {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// A length of 203 indicates an unattached event" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// NOTE: Length is being used to avoid string searches or Xml parsing (Speed comes at the cost of brittleness) [DP]" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return EventInformationXml.Length != 203;" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Store passes the instance itself to StoreEventRegistration and returns whatever the
            // repository returns, which may not be the same object.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration Store() {" );
            baseModelWriterContext.IncreaseTab( );

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return EventRegistrationRepository.StoreEventRegistration( this );" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "/// <summary>" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "/// Mark the scheduled By EventRegistration as completed" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "///" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Sets ExecutionEndTime from the local clock and IsComplete to true, then persists
            // through the static Update. IsReversible treats a non-null ExecutionEndTime as
            // executed, so this call is what makes a registration count as executed, or as a
            // completed reversal, there.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public void MarkAsComplete() {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ExecutionEndTime = DateTime.Now;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "IsComplete = true;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "Update( this );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#region Lazy Loading Support" );
            output.WriteLine();

            // These backing fields act as per-instance caches for the lazy properties below. A
            // null field means not loaded yet, which is why each getter tests its field for null
            // before it queries.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private {0}User _addedByUser;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private {0}User _executedByUser;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private {0}User _modifiedByUser;", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventProcess _eventProcess;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventRegistration _reversedByEventRegistration;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventRegistration _deletedByEventRegistration;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventRegistration _resetToPendingByEventRegistration;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventRegistration _resetToPendingEventRegistration;" );

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventRegistration _scheduledByEventRegistration;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private EventRegistration _reversedEventRegistration;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private List<EventRegistration> _scheduledEventRegistrations;" );

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private List<ValidationResult> _validationResults;" );

            output.WriteLine();
            // [XmlIgnore, JsonIgnore] keeps the navigation-style properties out of XML and JSON
            // output, so serialized registrations carry only the id columns, and serializers never
            // read these getters or trigger their loads.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "internal {0}User AddedByUser {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            // Worked case for int ids: AddedByUserId null gives GetValueOrDefault() 0, so nothing
            // loads and the cached field, possibly null, is returned. For Text ids null and the
            // empty string both mean no user. A load also requires
            // RepositoryStatus.QueriesAllowed, and a user found once is cached and never reloaded
            // while the field stays set.
            if( baseModelWriterContext.IdentityToken.UniqueIdentifierType == "Text" ) {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( AddedByUserId ) && _addedByUser == null && RepositoryStatus.QueriesAllowed ) {" );
                baseModelWriterContext.IncreaseTab();
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_addedByUser = {0}User.LoadIdentityUser( AddedByUserId );", baseModelWriterContext.Project.ProjectName );
            }
            else {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( AddedByUserId.GetValueOrDefault() != 0 && _addedByUser == null && RepositoryStatus.QueriesAllowed ) {" );
                baseModelWriterContext.IncreaseTab();
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_addedByUser = {0}User.LoadIdentityUser( AddedByUserId.GetValueOrDefault() );", baseModelWriterContext.Project.ProjectName );
            }
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _addedByUser;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// TODO: Look at entity LazyLoading set to confirm no flags are missed" );
            // The setter copies the user's identity property into AddedByUserId only for a
            // non-null value. Assigning null clears the cached user but keeps the id, so a later
            // get loads that same user again when queries are allowed.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( value != null ) {" );
            baseModelWriterContext.IncreaseTab();
            // value.{0} becomes, for example, value.Id when UniqueIdentifier is Id; that property
            // has to be assignable to the id type chosen from UniqueIdentifierType.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "AddedByUserId = value.{0};", baseModelWriterContext.IdentityToken.UniqueIdentifier );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_addedByUser = value;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // ModifiedByUser repeats the AddedByUser template with its own id and field, and
            // ExecutedByUser does the same after it; a change made to one of the three belongs in
            // all of them.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "internal {0}User ModifiedByUser {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            if( baseModelWriterContext.IdentityToken.UniqueIdentifierType == "Text" ) {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( ModifiedByUserId ) && _modifiedByUser == null && RepositoryStatus.QueriesAllowed ) {" );
                baseModelWriterContext.IncreaseTab();
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_modifiedByUser = {0}User.LoadIdentityUser( ModifiedByUserId );", baseModelWriterContext.Project.ProjectName );
            }
            else {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( ModifiedByUserId.GetValueOrDefault() != 0 && _modifiedByUser == null && RepositoryStatus.QueriesAllowed ) {" );
                baseModelWriterContext.IncreaseTab();
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_modifiedByUser = {0}User.LoadIdentityUser( ModifiedByUserId.GetValueOrDefault() );", baseModelWriterContext.Project.ProjectName );
            }
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _modifiedByUser;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( value != null ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ModifiedByUserId = value.{0};", baseModelWriterContext.IdentityToken.UniqueIdentifier );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_modifiedByUser = value;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // ReverseEvent fills ExecutedByUserId from the reversing user when it creates a
            // reversal registration, so on such a registration this property resolves to that
            // user.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "internal {0}User ExecutedByUser {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            if( baseModelWriterContext.IdentityToken.UniqueIdentifierType == "Text" ) {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( !string.IsNullOrEmpty( ExecutedByUserId ) && _executedByUser == null && RepositoryStatus.QueriesAllowed ) {" );
                baseModelWriterContext.IncreaseTab();
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_executedByUser = {0}User.LoadIdentityUser( ExecutedByUserId );", baseModelWriterContext.Project.ProjectName );
            }
            else {
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( ExecutedByUserId.GetValueOrDefault() != 0 && _executedByUser == null && RepositoryStatus.QueriesAllowed ) {" );
                baseModelWriterContext.IncreaseTab();
                output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_executedByUser = {0}User.LoadIdentityUser( ExecutedByUserId.GetValueOrDefault() );", baseModelWriterContext.Project.ProjectName );
            }
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _executedByUser;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( value != null ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ExecutedByUserId = value.{0};", baseModelWriterContext.IdentityToken.UniqueIdentifier );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_executedByUser = value;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // Three outcomes: during a change audit a non-zero EventProcessId returns null;
            // otherwise a non-zero id with nothing cached loads through EventProcess.Load when
            // queries are allowed; with id 0 the getter returns whatever was assigned through the
            // setter. The setter replaces only the cache and leaves EventProcessId untouched.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventProcess EventProcess {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing prevent adding previously stored EventProcess instances to the DbContext" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && EventProcessId.GetValueOrDefault() != 0 ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( EventProcessId.GetValueOrDefault() != 0 && _eventProcess == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab( );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_eventProcess = EventProcess.Load( EventProcessId.GetValueOrDefault() );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _eventProcess;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _eventProcess = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // ReversedByEventRegistration and ResetToPendingByEventRegistration look in the
            // opposite direction from the id-based properties: they return the first registration
            // whose ReversedEventRegistrationId, or ResetToPendingEventRegistrationId, equals this
            // one's EventRegistrationId. Example: if 57 reverses 42, reading this on 42 yields 57.
            // During a change audit both return null even when a value was assigned.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration ReversedByEventRegistration {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing return only newly aded instances" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            // EventRegistrationId 0 means the instance has not been inserted, so no stored row can
            // point at it and no query runs; the assigned value, if any, is returned.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( EventRegistrationId != 0 && _reversedByEventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_reversedByEventRegistration = QueryAll().FirstOrDefault( reversingEventRegistration => reversingEventRegistration.ReversedEventRegistrationId == EventRegistrationId );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _reversedByEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _reversedByEventRegistration = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // Loaded through this registration's own DeletedByEventRegistrationId using Load.
            // ReverseEvent sets that id on orphaned pending registrations just before deleting
            // them, so on those rows this resolves to the reversing registration.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration DeletedByEventRegistration {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing return only newly aded instances" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( DeletedByEventRegistrationId.GetValueOrDefault() != 0 && _deletedByEventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_deletedByEventRegistration = Load( DeletedByEventRegistrationId.GetValueOrDefault() );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _deletedByEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _deletedByEventRegistration = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration ResetToPendingByEventRegistration {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing return only newly aded instances" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( EventRegistrationId != 0 && _resetToPendingByEventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_resetToPendingByEventRegistration = QueryAll().FirstOrDefault( resettingEventRegistration => resettingEventRegistration.ResetToPendingEventRegistrationId == EventRegistrationId );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _resetToPendingByEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _resetToPendingByEventRegistration = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // Here and on the two properties after it, the audit branch returns null only when the
            // id is non-zero; with id 0 the getter falls through and returns the cached object,
            // which may be a registration assigned through the setter but not yet stored.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration ScheduledByEventRegistration {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing return only newly aded instances" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && ScheduledByEventRegistrationId.GetValueOrDefault() != 0 ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( ScheduledByEventRegistrationId.GetValueOrDefault() != 0 && _scheduledByEventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            // Going through Load means the loaded registration has had RestoreEventInformation
            // called, and an id with no stored row leaves the cache null, so the next read queries
            // again.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_scheduledByEventRegistration = Load( ScheduledByEventRegistrationId.GetValueOrDefault() );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _scheduledByEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _scheduledByEventRegistration = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration ReversedEventRegistration {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing return only newly aded instances" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && ReversedEventRegistrationId.GetValueOrDefault() != 0 ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( ReversedEventRegistrationId.GetValueOrDefault() != 0 && _reversedEventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_reversedEventRegistration = Load( ReversedEventRegistrationId.GetValueOrDefault() );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _reversedEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _reversedEventRegistration = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public EventRegistration ResetToPendingEventRegistration {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// During change auditing return only newly aded instances" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && ResetToPendingEventRegistrationId.GetValueOrDefault() != 0 ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            // This lookup loads the registration named by ResetToPendingEventRegistrationId, the
            // same id tested by the audit check above.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( ResetToPendingEventRegistrationId.GetValueOrDefault() != 0 && _resetToPendingEventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_resetToPendingEventRegistration = Load( ResetToPendingEventRegistrationId.GetValueOrDefault() );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _resetToPendingEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _resetToPendingEventRegistration = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public List<EventRegistration> ScheduledEventRegistrations {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            // During a change audit the getter returns a new list holding only cached entries
            // whose EventRegistrationId is 0, or null if the field was set to null. Because ToList
            // builds a new list, adding to or removing from the returned list does not change the
            // cache.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( _scheduledEventRegistrations == null ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _scheduledEventRegistrations.Where( scheduledEventRegistration => scheduledEventRegistration.EventRegistrationId == 0 ).ToList();" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            // Outside an audit a stored registration reloads through
            // QueryAllScheduledEventRegistrations whenever the cache is null or empty, so a
            // registration that scheduled nothing runs that query on every read, and a list
            // assigned empty through the setter is replaced by the stored rows.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( EventRegistrationId != 0 && ( _scheduledEventRegistrations == null || _scheduledEventRegistrations.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_scheduledEventRegistrations = EventRegistrationRepository.QueryAllScheduledEventRegistrations( EventRegistrationId ).ToList();" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _scheduledEventRegistrations;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _scheduledEventRegistrations = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            // Filled from ValidationResult.NoTrackingQueryAll filtered on this registration's id,
            // with the same reload-when-null-or-empty rule as the scheduled list. Unlike most of
            // the lazy properties it has no change-audit branch.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public List<ValidationResult> ValidationResults {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "get {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( EventRegistrationId != 0 && ( _validationResults == null || _validationResults.Count == 0 ) && RepositoryStatus.QueriesAllowed ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_validationResults = ValidationResult.NoTrackingQueryAll().Where( validationResult => validationResult.EventRegistrationId == EventRegistrationId ).ToList();" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _validationResults;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "set { _validationResults = value; }" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#endregion" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#region Unregistered Event Execution Support" );
            output.WriteLine();

            // Both unregistered-execution entry points keep their signatures so existing callers
            // still compile, but each call throws NotImplementedException regardless of its
            // arguments.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static void ExecuteUnregisteredEvent( string processName, NameValuePairInputCollection inputCollection ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "throw new NotImplementedException( \"EventRegistration.ExecuteUnregisteredEvent has been Deprecated.\" );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static void ExecuteUnregisteredViewEvent( string processName, NameValuePairInputCollection inputCollection ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "throw new NotImplementedException( \"EventRegistration.ExecuteUnregisteredViewEvent has been deprecated.\" );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#endregion" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#region Event Reversal Support" );
            output.WriteLine();
            // Convenience overload: Load fetches the target by id, then the registration overload
            // does the work and its returned reversal registration is discarded. Load gives null
            // for id 0 or an id with no row.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static void ReverseEvent( int eventToReverseEventRegistrationId, {0}User reversalUser ) {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ReverseEvent( Load( eventToReverseEventRegistrationId ), reversalUser );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            // Inserts the reversing registration before any reversal work, dated from
            // SystemDate.DateWithoutTime, timed with the current clock as both executed and start
            // time, credited to the reversal user as both adder and executor, and tied to the
            // target's process. Its ReversedEventRegistrationId is set at insert, which is what
            // lets ReversedByEventRegistration on the target find it.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static EventRegistration ReverseEvent( EventRegistration eventToReverseEventRegistration, {0}User reversalUser ) {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Load the EventProcess being reversed" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var eventProcessForReversal = EventProcess.Load( eventToReverseEventRegistration.EventProcessId.GetValueOrDefault() );" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Insert an EventRegistration that will be used to store the changes required to reverse the Reversal Target" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var reversalEventRegistration = Insert( new EventRegistration {" );

            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EffectiveDate = SystemDate.DateWithoutTime," );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ExecutedDate = DateTime.Now," );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ExecutionStartTime = DateTime.Now," );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ExecutedByUserId = reversalUser.{0},", baseModelWriterContext.IdentityToken.UniqueIdentifier );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "AddedByUserId = reversalUser.{0},", baseModelWriterContext.IdentityToken.UniqueIdentifier );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EventProcessId = eventProcessForReversal.Id," );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ReversedEventRegistrationId = eventToReverseEventRegistration.EventRegistrationId" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "} );" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Reverse Event" );
            // Binds to the (int, EventRegistration) overload because the second argument is an
            // EventRegistration; passing a user would select the first overload instead. If Insert
            // has assigned an id, the insert branch in that overload is skipped.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "ReverseEvent( eventToReverseEventRegistration.EventRegistrationId, reversalEventRegistration );" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// return the Reversal's EventRegistration" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return reversalEventRegistration;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public static void ReverseEvent( int eventToReverseEventRegistrationId, EventRegistration reversingEventRegistration ) {" );
            baseModelWriterContext.IncreaseTab();
            // ReadCommitted isolation for the ambient transaction. A zero Timeout in
            // System.Transactions requests no per-scope time limit, so a long reversal is not cut
            // off by the scope's own timeout.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var transactionOptions = new TransactionOptions {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "Timeout = TimeSpan.Zero," );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "IsolationLevel = IsolationLevel.ReadCommitted" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "};" );
            output.WriteLine();
            // Everything persisted inside the try runs in one ambient transaction. The catch
            // always rethrows, so Complete is reached only after the try body succeeds; on any
            // failure the scope is disposed without Complete and its work is rolled back.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "using( var transactionScope = new TransactionScope( TransactionScopeOption.Required, transactionOptions ) ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "try {" );
            baseModelWriterContext.IncreaseTab();
            
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Prepare the Reversing EventRegistration" );
            // A caller may pass an unsaved reversing registration; it is inserted here, inside the
            // transaction, so its id exists before the orphan deletions and history entries refer
            // to it.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if( reversingEventRegistration.EventRegistrationId == 0 ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "reversingEventRegistration = Insert( reversingEventRegistration );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Only the target's id reaches this overload, so the target is loaded here inside the
            // transaction and its event information restored before the process reads it.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var eventToReverseEventRegistration = Load( eventToReverseEventRegistrationId );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "eventToReverseEventRegistration.RestoreEventInformation();" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Disable SQL Constraint checks" );
            // Constraint checks stay disabled from here until ResetConstraintChecks after the
            // reversal outputs are stored. That reset sits inside the try body, so it runs only
            // when every step before it succeeds.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EventRegistrationRepository.DisableConstraintChecks( eventToReverseEventRegistration );" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Instantiate the process being reversed" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var eventProcessForReversal = EventProcess.Load( eventToReverseEventRegistration.EventProcessId.GetValueOrDefault() );" );
            // The process instance comes from the stored EventProcess name and is held in a local
            // named after the project, for example LedgerProcess; the two calls that follow use
            // the same generated name, so the three format arguments must stay in agreement.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var {0}Process = ProcessFactory.CreateProcess( eventProcessForReversal.Name );", baseModelWriterContext.Project.ProjectName );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Execute the Reversal process" );
            // Order matters: ExecuteReversalProcessing works on the target and the reversing
            // registration, StoreReversalOutputs then persists the results against the reversing
            // one, and only after that are constraint checks reset.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "{0}Process.ExecuteReversalProcessing( eventToReverseEventRegistration, reversingEventRegistration );", baseModelWriterContext.Project.ProjectName );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Store the Reversal Outputs & Reset SQL constraint checks" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "{0}Process.StoreReversalOutputs( reversingEventRegistration );", baseModelWriterContext.Project.ProjectName );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EventRegistrationRepository.ResetConstraintChecks( eventToReverseEventRegistration );" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Remove \"Orphaned\" pending Events" );
            // ToList runs the query once before any Delete, so the loop walks a fixed set. Only
            // registrations scheduled by the target that never executed, meaning ExecutedDate is
            // null, are removed. Example: target 42 scheduled 43, executed, and 44, pending; only
            // 44 is marked with the reversing id and deleted.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "foreach ( var orphanedEventRegistration in QueryAll().Where( eventRegistration => eventRegistration.ScheduledByEventRegistrationId == eventToReverseEventRegistrationId && eventRegistration.ExecutedDate == null ).ToList() ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "orphanedEventRegistration.DeletedByEventRegistrationId = reversingEventRegistration.EventRegistrationId;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "Delete( orphanedEventRegistration );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Handle intersection table history, if there are no impacted tables. (Otherwise, it's handled elsewhere.)" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if( !eventToReverseEventRegistration.EventInformation.ImpactedTables.Any() ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EntityRepository.PersistIntersectionHistoryTableEntries(eventToReverseEventRegistration.EventInformation.IntersectionTableEntries, reversingEventRegistration.EventRegistrationId, true);" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Mark the Reversing EventRegistration as complete" );
            // The reversing registration is read again by id so that MarkAsComplete updates a
            // freshly loaded instance rather than the one held since the start of the method.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "reversingEventRegistration = Load( reversingEventRegistration.EventRegistrationId );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "reversingEventRegistration.MarkAsComplete();" );
          
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "catch( Exception exception ) {" );
            baseModelWriterContext.IncreaseTab();
            // This outer WriteLine has no format arguments, so {0} and the escaped quotes reach
            // the generated string.Format untouched. At run time a failure reversing 42 surfaces
            // as ApplicationException "Error reversing event 42." with the original exception as
            // its inner exception.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error reversing event {0}.\", eventToReverseEventRegistrationId );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "finally {" );
            baseModelWriterContext.IncreaseTab();
            // The finally runs on success and failure alike, resetting the thread's DbContext
            // through DbContextManager and putting RepositoryStatus back through
            // SetToQueriesAllowed before the scope is completed or disposed.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesAllowed();" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "// Commit all persisted changes" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "transactionScope.Complete();" );

            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );

            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Three separate queries decide the answer. Example: registration 42 with
            // ExecutionEndTime set, no completed registration whose ReversedEventRegistrationId is
            // 42, and its own ReversedEventRegistrationId null returns true. A reversal of 42 that
            // exists but lacks ExecutionEndTime does not block it, a registration that is itself a
            // reversal never qualifies, and an id with no row fails hasBeenExecuted.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "internal static bool IsReversible( int eventRegistrationId ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( eventRegistrationId == 0 ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return false;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var hasBeenExecuted = QueryAll().Any( eventRegistration => eventRegistration.EventRegistrationId == eventRegistrationId && eventRegistration.ExecutionEndTime != null );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var hasBeenReversed = QueryAll().Any( eventRegistration => eventRegistration.ReversedEventRegistrationId == eventRegistrationId && eventRegistration.ExecutionEndTime != null );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var isAReversalEvent = QueryAll().Any( eventRegistration => eventRegistration.EventRegistrationId == eventRegistrationId && eventRegistration.ReversedEventRegistrationId != null );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( !hasBeenExecuted || hasBeenReversed || isAReversalEvent ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return false;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return true;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Both instance methods pass the entity name and entity object id from
            // EventInformation, plus this registration's EventRegistrationId and the user, to the
            // matching BaseEntity static, so EventInformation must be available on the instance
            // before either is called.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public void ResetToPending( {0}User reversingUser ) {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "BaseEntity.RestoreEventToPending( EventInformation.EntityName, EventInformation.EntityObjectId, EventRegistrationId, reversingUser );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public void Reverse( {0}User reversingUser ) {{", baseModelWriterContext.Project.ProjectName );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "BaseEntity.ReverseEvent( EventInformation.EntityName, EventInformation.EntityObjectId, EventRegistrationId, reversingUser );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#endregion" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#region Input Parameter support" );
            output.WriteLine();
            // Cache of the decoded input parameters, built on first use by
            // EnsureEventInputCollection and kept in step with InputsXml by UpdateInputParameter.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private NameValuePairInputCollection _eventInputCollection;" );
            output.WriteLine();

            // Returns null both for an unknown parameter name and for a parameter whose stored
            // value is null, so a caller cannot tell these two cases apart from the result alone.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public object RetrieveInputParameter( string parameterName ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EnsureEventInputCollection();" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( !_eventInputCollection.ContainsKey( parameterName ) ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return null;" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "return _eventInputCollection[parameterName];" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Only parameters that already exist are changed; an unknown name is ignored without
            // error and InputsXml is left as it was. On a change the whole collection is
            // reserialized into InputsXml, so the cache and the stored XML agree after every
            // update.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "public void UpdateInputParameter( string parameterName, object parameterValue ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "EnsureEventInputCollection();" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( _eventInputCollection.ContainsKey( parameterName ) ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_eventInputCollection[parameterName] = parameterValue;" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "InputsXml = EventProcess.BuildInputsXml( _eventInputCollection );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            // Builds the cache once per instance. The process is created from EventProcess.Name
            // even when InputsXml is empty, so an unknown process name throws ApplicationException
            // before an empty collection can be made; non-empty XML is decoded by that process's
            // DeserializeInputsXml.
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "private void EnsureEventInputCollection() {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( _eventInputCollection == null ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "var businessProcess = ProcessFactory.CreateProcess( EventProcess.Name );" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( businessProcess == null ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "throw new ApplicationException( string.Format( \"Unable to create Event Process (name: {0}).\", EventProcess.Name ) );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( InputsXml ) ) {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_eventInputCollection = new NameValuePairInputCollection();" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "else {" );
            baseModelWriterContext.IncreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "_eventInputCollection = businessProcess.DeserializeInputsXml( InputsXml );" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            output.WriteLine();

            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "#endregion" );

            // The last two DecreaseTab and brace pairs close the class body and then the namespace
            // block, after which the accumulated text is returned to OutputClass.
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            baseModelWriterContext.DecreaseTab();
            output.WriteLine( "".PadLeft( baseModelWriterContext.CurrentIndentationAmount ) + "}" );
            return output.ToString();
        }
    }
}
