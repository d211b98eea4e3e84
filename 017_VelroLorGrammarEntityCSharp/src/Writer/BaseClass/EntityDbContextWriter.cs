/*
 * Writes the C# source of a project's EntityDbContext class, an Entity Framework 6 DbContext, into
 * the Library\<project>\Repository folder under the output path. OutputClass builds the target
 * path, asks GenerateSource for the text and hands both to FileWriter.Write. GenerateSource writes
 * every line through one StringWriter and pads each line with
 * localContext.CurrentIndentationAmount spaces. It brackets every nested block with IncreaseTab
 * and DecreaseTab calls, which must stay paired. Apart from indentation, only the project name and
 * the UI entity list from EntityClassification change the output. The emitted class snapshots
 * values when entities load, sets Added, Modified and Unchanged states by hand, queues history
 * records and collects intersection-table rows on each save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	/// <summary>
	/// Holds no state of its own. OutputClass is the only public entry point. GenerateSource builds
	/// and returns the text, and nothing is written to disk until OutputClass passes that text on.
	/// </summary>
	public class EntityDbContextWriter {
		/// <summary>
		/// Derives the target path, builds the full source and passes both to FileWriter.Write in a
		/// single call.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// The path is joined with backslashes, so it uses Windows-style separators. With
			// OutputPath "out" and ProjectName "Shop" the target is
			// out\Library\Shop\Repository\EntityDbContext.cs.
			var outputFile = string.Format( @"{0}\Library\{1}\Repository\EntityDbContext.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
			// The whole file is assembled in memory first, so FileWriter.Write receives finished
			// text rather than a partly written class.
			var outputSrc = GenerateSource( sourceCodeContext );
			FileWriter.Write( outputFile, outputSrc );
		}

		/// <summary>
		/// Writes the class line by line, prefixing each line with CurrentIndentationAmount spaces
		/// through PadLeft on an empty string. An IncreaseTab follows every opening brace and a
		/// DecreaseTab comes before every closing brace. An unbalanced pair therefore shifts the
		/// indentation of everything written after it, though the emitted code still compiles.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var sw = new StringWriter();
			// Every tab change below is made on localContext. sourceCodeContext itself is never
			// passed to IncreaseTab or DecreaseTab in this method.
			var localContext = sourceCodeContext.CreateCopy();

			// The using block is written at the starting indentation, before any IncreaseTab. The
			// emitted file needs the EF6 System.Data.Entity namespaces and System.Data.SqlClient,
			// so the target project must reference those assemblies.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Configuration;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Common;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity.Core;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity.Core.Mapping;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity.Core.Metadata.Edm;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity.Core.Objects;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity.Infrastructure;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.Entity.ModelConfiguration.Conventions;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Data.SqlClient;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using System.Linq;" );
			// A bare WriteLine emits an empty line with no padding. These calls only separate
			// groups in the output.
			sw.WriteLine();
			// Types that the emitted methods use unqualified, such as BaseEntity, RepositoryStatus
			// or EventRegistration, must be reachable through one of these imports or the
			// project's own Model namespace.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.Model;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
			sw.WriteLine();
			// This namespace supplies InteractiveViews, SqlServerViewCacheFactory and
			// FileViewCacheFactory, which the emitted PreloadViews method uses.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using InteractivePreGeneratedViews;" );
			sw.WriteLine();
			// {0} becomes the project name, so a project called "Shop" yields "using Shop.Model;".
			// This line and the namespace line are the only header lines that take format
			// arguments.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "using {0}.Model;", localContext.Project.ProjectName );
			sw.WriteLine();
			// The doubled brace is the format escape for a literal "{". It is needed because this
			// call passes an argument. Lines written without arguments, such as the class header
			// below, keep single braces. Adding an argument to any of those lines would mean
			// doubling every brace in it.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "namespace {0}.Repository {{", localContext.Project.ProjectName );
			// This IncreaseTab and the next one are undone by the last two DecreaseTab calls
			// before the final closing braces. That leaves the namespace body one level deep and
			// the class members two levels deep.
			localContext.IncreaseTab();

			// The class is emitted as internal and partial, so it is visible only inside its own
			// assembly and other partial declarations of EntityDbContext can add to it.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal partial class EntityDbContext : DbContext {" );
			localContext.IncreaseTab();

			// The parameterless constructor neither subscribes to ObjectMaterialized nor calls
			// ConfigureContext. A context built this way keeps EF's default settings, and the
			// entities it loads get no OriginalValues snapshot.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public EntityDbContext() {}" );
			sw.WriteLine();

			// Only this constructor wires up materialization tracking and switches off the EF
			// features in ConfigureContext.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public EntityDbContext( string connectionString ) : base( connectionString ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectContext = ( ( IObjectContextAdapter )this ).ObjectContext;" );
			// The handler runs for each object EF materializes from a query, after its values are
			// populated and before the query returns it to the caller.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "objectContext.ObjectMaterialized += InitializeMaterializedEntity;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "ConfigureContext();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private void ConfigureContext() {" );
			localContext.IncreaseTab();

			// With AutoDetectChangesEnabled off, EF no longer compares snapshots by itself, so
			// ApplyEntityChanges, DetermineEntryState and the other state methods below set entity
			// states explicitly. With lazy loading and proxies off, entities are plain instances
			// and navigation properties fill only through explicit loading or Include. With
			// ValidateOnSaveEnabled off, SaveChanges skips data-annotation validation.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Configuration.LazyLoadingEnabled = false;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Configuration.AutoDetectChangesEnabled = false;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Configuration.ProxyCreationEnabled = false;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Configuration.ValidateOnSaveEnabled = false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// The as-cast on the next line yields null for objects that are not BaseEntity, and
			// those objects pass through untouched.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private void InitializeMaterializedEntity( object sender, ObjectMaterializedEventArgs args ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var entity = args.Entity as BaseEntity;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( entity != null ) {" );
			localContext.IncreaseTab();

			// A freshly loaded entity starts as InMemoryState.Unchanged. Its OriginalValues
			// snapshot is what DetermineEntryState later compares against through
			// DetectModification.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.InMemoryState = InMemoryState.Unchanged;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.CaptureOriginalAttributes();" );
			// Entry( entity ).OriginalValues holds the values as loaded. They are rebuilt into a
			// new dictionary, so the snapshot does not follow later state changes made on the
			// entry.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.OriginalValues = BuildOriginalValues( Entry( entity ).OriginalValues );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Turns DbPropertyValues into plain dictionaries. It recurses for complex properties,
			// which EF returns as nested DbPropertyValues. For an entity with Name "A" and a
			// complex Address whose City is "B", the result is {"Name": "A", "Address": {"City":
			// "B"}}. DetectModification walks the same shape and recurses wherever it finds a
			// nested dictionary.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static Dictionary<string, object> BuildOriginalValues( DbPropertyValues originalValues ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var result = new Dictionary<string, object>();" );
			// PropertyNames covers scalar and complex properties only, so the dictionary gets one
			// key for each of them and none for navigation properties.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var propertyName in originalValues.PropertyNames ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var value = originalValues[propertyName];" );
			// The type test decides between recursing and storing the value directly. A non-nested
			// value is stored exactly as the indexer returned it.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( value is DbPropertyValues ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "result[propertyName] = BuildOriginalValues( ( DbPropertyValues )value );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "result[propertyName] = value;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return result;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Returns a command whose SqlConnection has been created but not opened. The caller
			// must open it before executing the command, and must dispose both afterwards. Each
			// call builds a new connection, separate from the connection this context uses.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal DbCommand CreateDbCommand( string sqlQuery ) {" );
			localContext.IncreaseTab();

			// When the emitted file is compiled, either NET472 or NET5_0 must be defined, or
			// connectionString is never declared for the lines that follow. The directive lines
			// are written at body indentation, and each assignment is written one tab deeper.
			sw.WriteLine("".PadLeft( localContext.CurrentIndentationAmount ) + "#if NET472");
			localContext.IncreaseTab();
			// NET472 builds read the "EntityDbContext" entry from the config file's
			// connectionStrings section. If no such entry exists, the indexer returns null and
			// reading ConnectionString from it throws.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var connectionString = ConfigurationManager.ConnectionStrings[\"EntityDbContext\"].ConnectionString;" );
			localContext.DecreaseTab();
			sw.WriteLine("".PadLeft( localContext.CurrentIndentationAmount ) + "#elif NET5_0");
			localContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var connectionString = AppSettings.Instance.ConnectionString;" );
			localContext.DecreaseTab();
			sw.WriteLine("".PadLeft( localContext.CurrentIndentationAmount ) + "#endif");
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var dbConnection = new SqlConnection( connectionString );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var dbCommand = dbConnection.CreateCommand();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "dbCommand.CommandText = sqlQuery;" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return dbCommand;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// The XML doc comment is copied as written into the emitted file, directly above
			// ExecuteDirectSql.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <summary>" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// Used to directly execute SQL statements against the database" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "///" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// </summary>" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "/// <param name=\"sqlStatement\">SQL statement(s) to be executed</param>" );
			// The method is static, so it does not run on the instance it belongs to. The
			// statement runs on whichever context DbContextManager.GetThreadSafeContext returns.
			// ExecuteSqlCommand sends the text with no parameters, and the affected-row count it
			// returns is discarded.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal static void ExecuteDirectSql( string sqlStatement ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var dbContext = DbContextManager.GetThreadSafeContext();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "dbContext.Database.ExecuteSqlCommand( sqlStatement );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// RefreshMode.StoreWins reloads the registration's values from the database and
			// overwrites any unsaved in-memory changes to it.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void RefreshEventRegistration( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectContext = ( ( IObjectContextAdapter )this ).ObjectContext;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "objectContext.Refresh( RefreshMode.StoreWins, eventRegistration );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Attaches a modified object graph, then decides entry by entry whether each object is
			// inserted, updated or left alone, because automatic change detection is off.
			// Set<TEntity>().Add marks the root and every reachable untracked object as Added, and
			// the loop below corrects those states. The finally block clears only the audit flag,
			// so the query restriction from SetToQueriesNotAllowed stays in place after this
			// method returns.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void ApplyEntityChanges<TEntity>( TEntity modifiedEntity, EventRegistration eventRegistration ) where TEntity : BaseEntity {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
			// ChangeAuditInProgress is true only while Add walks the graph. The try/finally clears
			// it even if Add throws, and the state correction below runs only if Add succeeded.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.ChangeAuditInProgress = true;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Set<TEntity>().Add( modifiedEntity );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "finally {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.ChangeAuditInProgress = false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// objectIds records the ObjectId of each entity already handled in this pass, so a
			// second in-memory instance with the same ObjectId can be recognized.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectIds = new List<string>();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var detachedEntities = new List<BaseEntity>();" );
			// The loop covers every tracked BaseEntity, not only the graph just added, so entities
			// tracked from earlier calls on this context are examined again.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntry in ChangeTracker.Entries<BaseEntity>() ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var currentEntity = currentEntry.Entity;" );
			sw.WriteLine();

			// An entry that EF tracks as Unchanged while its entity still says InMemoryState.Added
			// is skipped entirely. It gets no duplicate check, no state decision and no
			// intersection-entry transfer.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !( currentEntry.State == EntityState.Unchanged && currentEntity.InMemoryState == InMemoryState.Added ) ) {" );
			localContext.IncreaseTab();

			// A repeated ObjectId means two objects in the graph stand for the same record. For
			// example, if two Order objects both carry ObjectId "X", the first is processed
			// normally. The second is detached, or an ApplicationException naming its type and id
			// is thrown if HasBeenCloned is true, which stops the whole operation.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( objectIds.Contains( currentEntity.ObjectId ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntity.HasBeenCloned ) {" );
			localContext.IncreaseTab();

			// WriteLine leaves the {0} and {1} in this emitted string untouched because no format
			// arguments are passed here. The string.Format call inside the emitted code fills them
			// at run time.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ApplicationException( string.Format( \"Inconsistent copy of object found in object graph. Type: {0}, ObjectId: {1}\", currentEntity.GetTypeName(), currentEntity.ObjectId ) );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "detachedEntities.Add( currentEntity );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Detached;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			// Only the first instance of each ObjectId is recorded here, which is what lets the
			// Contains check above catch later instances.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "objectIds.Add( currentEntity.ObjectId );" );
			sw.WriteLine();

			// An entity still marked Added in memory may already have a database row.
			// AttemptToMarkAsInMemoryUnchanged looks that row up and may switch the entity to
			// Unchanged.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntity.InMemoryState == InMemoryState.Added ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "AttemptToMarkAsInMemoryUnchanged( currentEntry, currentEntity );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// This is a separate if rather than an else, so an entity that
			// AttemptToMarkAsInMemoryUnchanged has just turned Unchanged is classified in the same
			// pass. Entities still Added skip this step and stay EntityState.Added.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntity.InMemoryState == InMemoryState.Unchanged || currentEntity.InMemoryState == InMemoryState.Changed ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "DetermineEntryState( currentEntry, currentEntity );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// If present move any Intersection Entity Entries from the current Entity over to the EventRegistration" );
			// This runs for every non-duplicate entity, whatever state it ends in, and copies the
			// intersection rows the entity reports into the registration's event information.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.EventInformation.IntersectionTableEntries.AddRange( currentEntity.GetIntersectionTableEntries() );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			localContext.DecreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Histories pulled in by Add are set back to Unchanged, so this stage never writes
			// them. PrepareEntityHistoriesForStore later does the reverse and sets everything
			// except histories to Unchanged.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Ensure no History objects are marked as Added or Modified" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntry in ChangeTracker.Entries().Where( entry => ( entry.Entity is EntityHistory ) && entry.State != EntityState.Unchanged ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Unchanged;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Chooses between Modified and Unchanged for an entity that has a database row. The
			// checks run in order: a restore from delete wins outright. Next, if a snapshot
			// exists, the field comparison decides. With no snapshot, the entity's own
			// HasPropertyChanges decides. If a snapshot exists but shows no difference, the third
			// test fails because OriginalValues is not null, and the entry ends Unchanged.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static void DetermineEntryState( DbEntityEntry entry, BaseEntity entity ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( entity.HasBeenRestoredFromDelete ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.State = EntityState.Modified;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			// DetectModification also returns false for a null snapshot. The explicit null test
			// here sends that case to HasPropertyChanges instead of straight to Unchanged.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( entity.OriginalValues != null && DetectModification( entry.CurrentValues, entity.OriginalValues ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.State = EntityState.Modified;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( entity.OriginalValues == null && entity.HasPropertyChanges() ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.State = EntityState.Modified;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.State = EntityState.Unchanged;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// A database lookup happens only for a nonzero primary key. With a key of 0, no query
			// is made and the entry is set back to Added.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static void AttemptToMarkAsInMemoryUnchanged( DbEntityEntry entry, BaseEntity entity ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "DbPropertyValues databaseValues = null;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( entity.GetPrimaryKeyIdValue() != 0 ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "databaseValues = LoadDatabaseValues( entry );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// Null here covers both a zero key and a nonzero key with no matching row. The entry
			// is set to Added again because LoadDatabaseValues left it Modified.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( databaseValues == null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.State = EntityState.Added;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.InMemoryState = InMemoryState.Added;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			// When a row is found, the database values become the OriginalValues snapshot.
			// DetermineEntryState, which ApplyEntityChanges calls right after this, then marks the
			// entry Modified only if the current values differ from the stored row. Example: key
			// 42 with stored Name "A" and in-memory Name "B" gives Modified, while equal names
			// give Unchanged.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.InMemoryState = InMemoryState.Unchanged;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.OriginalValues = BuildOriginalValues( databaseValues );" );
			// Outside history mode, the stored TimeStamp is copied to the entity and to both the
			// current and original value on the entry. Any row-version comparison EF makes during
			// the update then uses the value just read, not the value the object arrived with.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !entity.InHistoryMode ) {" );
			localContext.IncreaseTab();

			// The stored "TimeStamp" value is cast to byte[], so every non-history entity reaching
			// this branch must have a TimeStamp property of that type, or the cast or the Property
			// call throws.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.TimeStamp = ( byte[] )databaseValues[\"TimeStamp\"];" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.Property( \"TimeStamp\" ).CurrentValue = databaseValues[\"TimeStamp\"];" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.Property( \"TimeStamp\" ).OriginalValue = databaseValues[\"TimeStamp\"];" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Called only from AttemptToMarkAsInMemoryUnchanged, and only after the primary key
			// has been checked to be nonzero.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static DbPropertyValues LoadDatabaseValues( DbEntityEntry entry ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();
			// The entry is switched to Modified before the database lookup and stays Modified when
			// the method returns. GetDatabaseValues returns null when no row exists, and the caller
			// then treats the entity as new and sets it back to Added. Any exception is passed on
			// to the caller.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entry.State = EntityState.Modified;" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return entry.GetDatabaseValues();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Runs last in PrepareEntitiesForStore. It looks at every relationship entry EF holds
			// in the Added state. Where InsertWillCauseError returns true, it changes that entry
			// to Unchanged, so SaveChanges writes no row for that link; the entities at either end
			// keep their own states.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private void SynchronizeRelationshipEntityState() {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectContext = ( ( IObjectContextAdapter )this ).ObjectContext;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var addedEntities = objectContext.ObjectStateManager.GetObjectStateEntries( EntityState.Added );" );
			// The Where filter keeps only relationship entries. Added entity entries are handled
			// by SetBaseEntityState and SetEventRegistrationState.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var objectStateEntry in addedEntities.Where( entry => entry.IsRelationship ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Grab reference to the Parent Entity in the relationship" );
			// For a relationship entry, CurrentValues holds the EntityKey of each end. Index 0 is
			// treated as the parent and index 1 as the child, which is the order
			// InsertWillCauseError expects.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentEntityKey = ( EntityKey )objectStateEntry.CurrentValues[0];" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentObject = objectContext.GetObjectByKey( parentEntityKey );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Grab reference to the Child Entity in the relationship" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childEntityKey = ( EntityKey )objectStateEntry.CurrentValues[1];" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childObject = objectContext.GetObjectByKey( childEntityKey );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Determine whether the relationship entry needs to be detached" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( InsertWillCauseError( parentObject, childObject ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "objectStateEntry.ChangeState( EntityState.Unchanged );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Returns true when the link between parent and child must not be inserted. Example:
			// with an Unchanged parent and an Unchanged PersistableEntity child that
			// WasAddedAsNewListItem, the result depends on HasNewParentObjectId( parent.ObjectId
			// ). If that returns true, the method returns false and the link is inserted. If it
			// returns false, the method returns true and the link is suppressed.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private bool InsertWillCauseError( object parentEntity, object childEntity ) {" );
			localContext.IncreaseTab();
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Grab the Entry state value for the Parent and Child Entities and determine whether the Child Entity is an EventRegistration instance" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectContext = ( ( IObjectContextAdapter )this ).ObjectContext;" );
			// GetObjectStateEntry throws if the object has no state entry, so both ends must be
			// tracked by this context.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentEntityEntryState = objectContext.ObjectStateManager.GetObjectStateEntry( parentEntity ).State;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childEntityEntryState = objectContext.ObjectStateManager.GetObjectStateEntry( childEntity ).State;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childEntityIsEventRegistration = childEntity is EventRegistration;" );
			sw.WriteLine();

			// A new child keeps the link, and so does a new parent whose child is not an
			// EventRegistration. An added parent linked to an EventRegistration falls through to
			// the EventRegistration rules below.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( ( parentEntityEntryState == EntityState.Added && !childEntityIsEventRegistration ) || childEntityEntryState == EntityState.Added ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// A PersistableEntity child keeps its link (false) when it was not added as a new list
			// item, or when its parent is not a PersistableEntity.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childPersistableEntityInstance = childEntity as PersistableEntity;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( childPersistableEntityInstance != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( childPersistableEntityInstance.WasAddedAsNewListItem() ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentPersistableEntityInstance = parentEntity as PersistableEntity;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if( parentPersistableEntityInstance != null){" );
			localContext.IncreaseTab();

			// HasNewParentObjectId receives the parent's ObjectId. A false result suppresses the
			// link.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !childPersistableEntityInstance.HasNewParentObjectId( parentPersistableEntityInstance.ObjectId ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return true;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// An EventRegistration child keeps its link only when AddedToCreateIntersectionEntry
			// is set and ReversedByEventRegistration is null. Either failing condition returns
			// true.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( childEntityIsEventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var eventRegistration = ( EventRegistration )childEntity;" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !eventRegistration.AddedToCreateIntersectionEntry ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return true;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( eventRegistration.ReversedByEventRegistration != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return true;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// For any other child type, an added link is suppressed.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return true;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Compares current values against the snapshot from BuildOriginalValues and stops at
			// the first difference. A null snapshot counts as no change. The EventRegistrationId
			// key is excluded, so a change to that column alone never marks an entity Modified.
			// Keys come from the snapshot, so a property present in currrentValues but absent from
			// the snapshot is never compared.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static bool DetectModification( DbPropertyValues currrentValues, Dictionary<string, object> originallyLoadedValues ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( originallyLoadedValues == null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// The Where clause filters by key name alone. It is applied again at each level of
			// recursion, so an EventRegistrationId key inside a nested dictionary is skipped too.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var originalValue in originallyLoadedValues.Where( origValue => origValue.Key != \"EventRegistrationId\" ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "bool changeDetected;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( originalValue.Value is Dictionary<string, object> ) {" );
			localContext.IncreaseTab();

			// A nested dictionary marks a complex property. The matching current value is cast to
			// DbPropertyValues and compared recursively, so the snapshot and the current values
			// must have the same shape.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "changeDetected = DetectModification( ( DbPropertyValues )currrentValues[originalValue.Key], ( Dictionary<string, object> )originalValue.Value );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			// Two byte arrays are compared byte by byte. Other values, and the TimeStamp row
			// version, which the database and not the entity changes, are compared as strings, so
			// null and an empty string count as equal and two TimeStamp arrays always match. A
			// decimal read as 1.0 and later set to 1.00 gives "1.0" against "1.00", which counts
			// as a change. The strings depend on the current culture.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "changeDetected = originalValue.Key != \"TimeStamp\" && originalValue.Value is byte[] && currrentValues[originalValue.Key] is byte[] ? !( ( byte[] )originalValue.Value ).SequenceEqual( ( byte[] )currrentValues[originalValue.Key] ) : Convert.ToString( currrentValues[originalValue.Key] ) != Convert.ToString( originalValue.Value );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// End Detection if a change has been discovered" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( changeDetected ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return true;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			// Reaching this point means every compared value matched. An empty snapshot compares
			// nothing and also ends here.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Saves the changes prepared by ApplyEntityChanges. PrepareEntitiesForStore adjusts
			// states and queues history records, and SaveChanges writes them. After that,
			// intersection entries are read from the relationship entries.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void SaveEntityChanges( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "PrepareEntitiesForStore( eventRegistration );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "SaveChanges();" );
			// This runs only after SaveChanges returns. EF has then accepted the changes, so links
			// inserted by this save are now Unchanged and are included.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.EventInformation.IntersectionTableEntries.AddRange( GetIntersectionTableEntries() );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			// DbUpdateConcurrencyException derives from Exception, so this catch must come before
			// the general one, because C# rejects the reverse order. A concurrency failure is
			// rethrown as ConcurrencyException with the EF exception as its inner exception.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "catch ( DbUpdateConcurrencyException exception ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ConcurrencyException( \"Error Saving Entity Changes.\", exception );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			localContext.IncreaseTab();

			// Any other exception whose message contains "committed" is not rethrown; its
			// intersection entries are collected just as on success, and the method returns
			// normally. Every other exception is wrapped in an ApplicationException.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !exception.Message.Contains( \"committed\" ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error Saving Entity Changes.\", exception );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.EventInformation.IntersectionTableEntries.AddRange( GetIntersectionTableEntries() );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Deletes an entity. Remove marks it Deleted, then the same preparation and save steps
			// as SaveEntityChanges run. Exceptions are handled the same way, but no intersection
			// entries are collected, either on success or after a swallowed "committed" error.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void RemoveEntity<TEntity>( TEntity entity, EventRegistration eventRegistration ) where TEntity : BaseEntity {" );
			localContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Set<TEntity>().Remove( entity );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "PrepareEntitiesForStore( eventRegistration );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "SaveChanges();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "catch ( DbUpdateConcurrencyException exception ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ConcurrencyException( \"Error Saving Entity Changes.\", exception );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "catch ( Exception exception ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( !exception.Message.Contains( \"committed\" ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ApplicationException( \"Error Saving Entity Changes.\", exception );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// The order matters. SetEventRegistrationState runs again after SetBaseEntityState, so
			// registration entries affected by the reference assignments and AddHistory calls are
			// reduced a second time. Relationship entries are adjusted last, once all entity
			// states are settled, because InsertWillCauseError reads those states.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void PrepareEntitiesForStore( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "SetEventRegistrationState( eventRegistration );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "SetBaseEntityState( eventRegistration );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "SetEventRegistrationState( eventRegistration );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "SynchronizeRelationshipEntityState();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Stamps every changed BaseEntity entry with the current registration and records a
			// history of the matching kind. Modified gives "Update", Added gives "Insert" and
			// Deleted gives "Delete". A Modified entity restored from delete gets "Insert"
			// instead, and its restore flag is cleared. Each entity is then queued with
			// AddUnpreparedEntity so PrepareEntityHistoriesForStore can finish its history.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private void SetBaseEntityState( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Iterate over all ChangeTracker \"BaseEntity\" entries currently marked as \"Added\" or \"Modified\"" );
			// Entries() never returns Detached entries, so dropping Unchanged leaves only the
			// Added, Modified and Deleted entries handled below.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntry in ChangeTracker.Entries<BaseEntity>().Where( entry => entry.State != EntityState.Unchanged ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var currentEntity = currentEntry.Entity;" );
			// Sets the entity's "EventRegistration" navigation to the current registration.
			// Reference throws if the entity type has no reference navigation with that name.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.Reference<EventRegistration>( \"EventRegistration\" ).CurrentValue = eventRegistration;" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Ensure the appropriate History Entity is created" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntry.State == EntityState.Modified ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntity.HasBeenRestoredFromDelete ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Create an \"Insert\" History Entity" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntity.AddHistory( \"Insert\", eventRegistration );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.AddUnpreparedEntity( currentEntity );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Reset Restoration flag" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntity.HasBeenRestoredFromDelete = false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntity.AddHistory( \"Update\", eventRegistration );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.AddUnpreparedEntity( currentEntity );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( currentEntry.State == EntityState.Added ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Create an \"Insert\" History Entity" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntity.AddHistory( \"Insert\", eventRegistration );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.AddUnpreparedEntity( currentEntity );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( currentEntry.State == EntityState.Deleted ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Create an \"Delete\" History Entity" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntity.AddHistory( \"Delete\", eventRegistration );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.AddUnpreparedEntity( currentEntity );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Leaves at most one writable EventRegistration entry for the current registration id
			// and detaches conflicting copies. Example: for current id 7 with an Added copy and an
			// Unchanged copy, the Unchanged copy is detached. The Added copy becomes Modified and
			// takes the registration's TimeStamp.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private void SetEventRegistrationState( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			// objectIds collects the nonzero EventRegistrationId of each Added or Modified
			// registration the final loop keeps. Id 0 is never recorded.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectIds = new List<int>();" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Attempt to load duplicate ChangeTracker entries for the current EventRegistration instance" );
			// Only the first entry in each state is taken. Further Added copies with the current
			// id are removed by the remaining-Added loop below.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var addedEntry = ChangeTracker.Entries<EventRegistration>().FirstOrDefault( entry => entry.Entity.EventRegistrationId == eventRegistration.EventRegistrationId && entry.State == EntityState.Added );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var modifiedEntry = ChangeTracker.Entries<EventRegistration>().FirstOrDefault( entry => entry.Entity.EventRegistrationId == eventRegistration.EventRegistrationId && entry.State == EntityState.Modified );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var unchangedEntry = ChangeTracker.Entries<EventRegistration>().FirstOrDefault( entry => entry.Entity.EventRegistrationId == eventRegistration.EventRegistrationId && entry.State == EntityState.Unchanged );" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// If present, \"detach\" the duplicate entry marked as Unchanged" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( addedEntry != null && unchangedEntry != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "unchangedEntry.State = EntityState.Detached;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// If there is no ChangeTracker entry marked as Modified, then set the duplicate marked as \"Added\" to \"Modified\"" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( modifiedEntry == null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "addedEntry.State = EntityState.Modified;" );
			// The promoted copy takes eventRegistration's TimeStamp, so its row version matches
			// the current instance.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "addedEntry.Entity.TimeStamp = eventRegistration.TimeStamp;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			// When there is an Added copy and a Modified copy but no Unchanged copy, the Modified
			// one is detached and the Added one is promoted to Modified in its place.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( addedEntry != null && modifiedEntry != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modifiedEntry.State = EntityState.Detached;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "addedEntry.State = EntityState.Modified;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "addedEntry.Entity.TimeStamp = eventRegistration.TimeStamp;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			// An Added copy with no Unchanged or Modified copy beside it is detached.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( addedEntry != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "addedEntry.State = EntityState.Detached;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Remove any remaining instances of this event in an \"Added\" state" );

			// Every entry still Added with the current id is detached here. A promoted copy is now
			// Modified and is not matched. Example: for id 7 with Added, Modified and Unchanged
			// copies, the Unchanged copy is detached above. The Added copy stays Added because a
			// Modified copy exists, so this loop detaches it and only the Modified copy remains.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var remainingAddedEntries = ChangeTracker.Entries<EventRegistration>().Where( entry => entry.Entity.EventRegistrationId == eventRegistration.EventRegistrationId && entry.State == EntityState.Added );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var remainingAddedEntry in remainingAddedEntries ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "remainingAddedEntry.State = EntityState.Detached;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// A final pass over Added and Modified registrations of any id. A later entry whose
			// nonzero id has already been seen is detached.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntry in ChangeTracker.Entries<EventRegistration>().Where( entry => entry.State != EntityState.Unchanged && entry.State != EntityState.Detached ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var currentEntity = currentEntry.Entity;" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( objectIds.Contains( currentEntity.EventRegistrationId ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Detached;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			// Id 0 is not recorded, so several registrations with id 0 are never treated as
			// duplicates of one another.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntity.EventRegistrationId != 0 ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "objectIds.Add( currentEntity.EventRegistrationId );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// An Added registration with a nonzero id other than the current one is detached.
			// Example: with current id 7, an Added entry with id 9 is detached, while an Added
			// entry with id 0 keeps its state.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( currentEntry.State == EntityState.Added && currentEntity.EventRegistrationId != eventRegistration.EventRegistrationId && currentEntity.EventRegistrationId != 0 ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Detached;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( currentEntry.State == EntityState.Modified && ( currentEntity.EventRegistrationId == 0 || currentEntity.EventRegistrationId != eventRegistration.EventRegistrationId ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Modified;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( currentEntry.State == EntityState.Added && currentEntity.EventRegistrationId != 0 && currentEntity.EventRegistrationId != eventRegistration.EventRegistrationId ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Unchanged;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Only records a "Delete" history on the entity. It changes no entry state and does
			// not queue the entity for PrepareEntityHistoriesForStore.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void PrepareEntityForDeletion( BaseEntity entity, EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Create an \"Delete\" History Entity" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "entity.AddHistory( \"Delete\", eventRegistration );" );
			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// The second stage after the entity save. Each queued entity finishes its history
			// while ChangeAuditInProgress is set. Then every non-history entry is set to
			// Unchanged, so a following SaveChanges writes history rows only.
			// FlushUnpreparedEntityList sits outside the try, so it runs only if every
			// PrepareHistoryForStore call returned; after an exception the queue is left as it
			// was.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void PrepareEntityHistoriesForStore( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Set ChangeAudit flag to indicate that Entities that haven't changed should be excluded from addition to the DbContext" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.ChangeAuditInProgress = true;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Ensure all Created History Entities have been added to the DBContext" );
			// The loop covers the entities queued by AddUnpreparedEntity in SetBaseEntityState.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntity in eventRegistration.UnpreparedEntities ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntity.PrepareHistoryForStore();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "finally {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.ChangeAuditInProgress = false;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "eventRegistration.FlushUnpreparedEntityList();" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Ensure only History objects are marked as Added or Modified" );
			// This filter is the opposite of the one in ApplyEntityChanges. Every entry that is
			// not an EntityHistory goes back to Unchanged, Deleted ones included.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntry in ChangeTracker.Entries().Where( entry => !( entry.Entity is EntityHistory ) && entry.State != EntityState.Unchanged ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.State = EntityState.Unchanged;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Calls ResetEntityState on every tracked BaseEntity while queries are disabled.
			// QueriesAllowed is restored to its earlier value in finally, even if a reset throws.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "internal void ResetEntities( EventRegistration eventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = false;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "try {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var currentEntry in ChangeTracker.Entries<BaseEntity>() ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "currentEntry.Entity.ResetEntityState();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "finally {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// EF6 builds the model once per context type per application domain, so this method
			// runs when the model is first needed. Changes here take effect only after the
			// application restarts.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "protected override void OnModelCreating( DbModelBuilder modelBuilder ) {" );
			localContext.IncreaseTab();

			// A null initializer stops EF from creating or checking the database schema, so the
			// database must already match the mapping.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Database.SetInitializer<EntityDbContext>(null);" );
			sw.WriteLine();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Disable Pluralizing of table names" );
			// With pluralizing off, an entity class named Order maps to a table named Order rather
			// than Orders.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();" );
			sw.WriteLine();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Disable Cascading Delete conventions" );
			// With both cascade conventions removed, the model EF builds does not cascade deletes
			// from a principal to its dependents.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Conventions.Remove<ManyToManyCascadeDeleteConvention>();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Conventions.Remove<OneToManyCascadeDeleteConvention>();" );
			sw.WriteLine();
			// The base classes are ignored, so EF maps only the concrete entity types and builds
			// no table or inheritance hierarchy for EntityAttribute, PersistableEntity or
			// BaseEntity.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Ignore<EntityAttribute>();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Ignore<PersistableEntity>();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Ignore<BaseEntity>();" );
			// Emits one Ignore line per UI entity, and none when the list is null. Example:
			// Namespace "Shop" and Name "Order" produce
			// modelBuilder.Ignore<Shop.UiModel.UiOrder>();. The "UiModel" segment and the "Ui"
			// prefix are fixed, so the UI classes must follow that naming.
			if ( localContext.EntityClassification.UiEntities != null ) {
				foreach ( var qualifiedName in localContext.EntityClassification.UiEntities ) {
					sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "modelBuilder.Ignore<{0}.UiModel.Ui{1}>();", qualifiedName.Namespace, qualifiedName.Name );
				}
			}

			sw.WriteLine();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Build Table maps" );
			// BuildTableMaps runs before IgnoreProcessClasses, and both run on the same builder
			// before base.OnModelCreating.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "BuildTableMaps( modelBuilder );" );
			sw.WriteLine();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Ignore Process classes" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "IgnoreProcessClasses( modelBuilder );" );
			sw.WriteLine();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Call the base object's OnModelCreating method" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "base.OnModelCreating( modelBuilder );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Meant to be called after SaveChanges, when newly inserted links are Unchanged. Every
			// Unchanged relationship is examined, not just the ones this save inserted, so the
			// conditions below are all that limit the result.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private IEnumerable<IntersectionTableEntry> GetIntersectionTableEntries() {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Initialize local variables" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectContext = ( ( IObjectContextAdapter )this ).ObjectContext;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var unchangedEntries = objectContext.ObjectStateManager.GetObjectStateEntries( EntityState.Unchanged );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var intersectionTableEntries = new List<IntersectionTableEntry>();" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Iterate over the list of unchanged Relationship entries" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "foreach ( var objectStateEntry in unchangedEntries.Where( entry => entry.IsRelationship ) ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Grab reference to the Parent Entity in the relationship" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentEntityKey = ( EntityKey )objectStateEntry.CurrentValues[0];" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentObject = objectContext.GetObjectByKey( parentEntityKey );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Grab reference to the Child Entity in the relationship" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childEntityKey = ( EntityKey )objectStateEntry.CurrentValues[1];" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childObject = objectContext.GetObjectByKey( childEntityKey );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// If both tables are PersistableEntity objects, add a new IntersectionTableEntry to the list of entries" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childEntity = childObject as PersistableEntity;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var parentEntity = parentObject as PersistableEntity;" );
			// A link between two PersistableEntity objects yields an entry only if the child was
			// added as a new list item under this parent. Otherwise, a PersistableEntity parent
			// linked to an EventRegistration always yields one, and any other link is ignored.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( childEntity != null && parentEntity != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( childEntity.WasAddedAsNewListItem() && childEntity.HasNewParentObjectId( parentEntity.ObjectId ) ) {" );
			localContext.IncreaseTab();

			// objectStateEntry.EntitySet.Name is the association set name that
			// CreateIntersectionTableEntry looks up in the mapping.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "intersectionTableEntries.Add( CreateIntersectionTableEntry( this, objectStateEntry.EntitySet.Name, ( PersistableEntity )parentObject, ( PersistableEntity )childObject ) );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else if ( parentObject is PersistableEntity && childObject is EventRegistration ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var eventRegistration = ( EventRegistration ) childObject;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "intersectionTableEntries.Add( CreateIntersectionTableEntry( this, objectStateEntry.EntitySet.Name, ( PersistableEntity ) parentObject, eventRegistration ) );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return intersectionTableEntries;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Maps an association set to its store link table through the conceptual-to-store
			// mapping. The first store column is paired with the parent key and the second with
			// the child key, so the pairing relies on the table's column order. Example: for table
			// dbo.OrderProduct, parent key 5 and child key 12, the entry has TableName
			// "[dbo].[OrderProduct]", LeftColumnValue 5, RightColumnValue 12 and Operation
			// "Insert".
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "private static IntersectionTableEntry CreateIntersectionTableEntry( IObjectContextAdapter context, string associationSetName, PersistableEntity parentEntity, object childObject ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var metadata = context.ObjectContext.MetadataWorkspace;" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Attempt to find the mapping between conceptual and storage model for this entity set using the EntitySetMappings" );
			// CSSpace holds the conceptual-to-store mappings. Single() throws unless there is
			// exactly one container mapping, and SingleOrDefault on the next line throws if two
			// association sets share the name.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var associataionSetMappings = metadata.GetItems<EntityContainerMapping>( DataSpace.CSSpace ).Single().AssociationSetMappings.ToList();" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var mapping = associataionSetMappings.SingleOrDefault( x => x.AssociationSet.Name == associationSetName );" );
			sw.WriteLine();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( mapping != null ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var tableMetaData = mapping.StoreEntitySet;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var tableColumns = tableMetaData.ElementType.Properties;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "int rightColumnValue;" );
			// Column index 1 gives the right column name and index 0 the left one, so the link
			// table needs at least two columns.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var rightColumnName = tableColumns[1].Name;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if ( childObject is PersistableEntity ) {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var childEntity = ( PersistableEntity ) childObject;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "rightColumnValue = childEntity.GetPrimaryKeyIdValue();" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "else {" );
			localContext.IncreaseTab();

			// Any child that is not a PersistableEntity is cast to EventRegistration, so only
			// those two types may be passed. For a registration, the right column name is fixed to
			// "EventRegistrationId" instead of taken from the table's second column.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var eventRegistration = ( EventRegistration ) childObject;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "rightColumnValue = eventRegistration.EventRegistrationId;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "rightColumnName = \"EventRegistrationId\";" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "// Return an IntersectionTableEntry for the intersection table" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return new IntersectionTableEntry {" );
			localContext.IncreaseTab();

			// Schema and table are each wrapped in square brackets, SQL Server's identifier
			// quoting, giving for example "[dbo].[OrderProduct]".
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "TableName = string.Format( \"[{0}].[{1}]\", tableMetaData.Schema, tableMetaData.Table )," );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "LeftColumnName = tableColumns[0].Name," );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "LeftColumnValue = parentEntity.GetPrimaryKeyIdValue()," );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RightColumnName = rightColumnName," );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "RightColumnValue = rightColumnValue," );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "Operation = \"Insert\"" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "};" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// Reached only when no association set mapping has the given name. The exception
			// message includes that name.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Unable to determine name of intersection table. ({0})\", associationSetName );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage );" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );
			sw.WriteLine();

			// Installs the InteractivePreGeneratedViews view cache, so EF gets its mapping views
			// from that cache instead of generating them on first use. If a
			// SqlServerViewCacheFactory or FileViewCacheFactory is already installed, the call
			// returns, so repeated calls do not replace the factory.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "public void PreloadViews() {" );
			localContext.IncreaseTab();

			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var objectContext = ( ( IObjectContextAdapter )this ).ObjectContext;" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "var viewCache = ( StorageMappingItemCollection )objectContext.MetadataWorkspace.GetItemCollection( DataSpace.CSSpace );" );
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "if( viewCache.MappingViewCacheFactory is SqlServerViewCacheFactory || viewCache.MappingViewCacheFactory is FileViewCacheFactory ) {" );
			localContext.IncreaseTab();
			
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "return;" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// As in CreateDbCommand, the connection string comes from the config file under NET472
			// and from AppSettings under NET5_0. With neither symbol defined, no factory call is
			// emitted and the method does only the type check.
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#if NET472" );
			localContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "InteractiveViews.SetViewCacheFactory( this, new SqlServerViewCacheFactory( ConfigurationManager.ConnectionStrings[\"EntityDbContext\"].ConnectionString ) );" );
			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "#elif NET5_0" );
			localContext.IncreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "InteractiveViews.SetViewCacheFactory( this, new SqlServerViewCacheFactory( AppSettings.Instance.ConnectionString ) );" );
			localContext.DecreaseTab();
			sw.WriteLine("".PadLeft( localContext.CurrentIndentationAmount ) + "#endif");
			
			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// These two braces close the class and the namespace. They land back at the starting
			// indentation only if every earlier IncreaseTab has a matching DecreaseTab.
			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			localContext.DecreaseTab();
			sw.WriteLine( "".PadLeft( localContext.CurrentIndentationAmount ) + "}" );

			// Returns everything written to the StringWriter, and OutputClass passes it to
			// FileWriter.Write.
			return sw.ToString();
		}
	}
}
