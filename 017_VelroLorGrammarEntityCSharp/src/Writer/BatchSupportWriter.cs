/*
 * Emits C# source text for a fixed set of batch-processing entity classes, to be spliced into a
 * generated class body. GenerateSource wraps the output in a Batch Support region and picks one
 * private writer by the exact entity name. Each writer appends whole method declarations to the
 * shared StringWriter. Indentation comes from the SourceCodeContext: every writer works on its own
 * CreateCopy and raises and lowers the level in balanced pairs around each nested block, so each
 * writer ends at the level it began. The emitted code relies on members of the target class and
 * its environment, such as QueryAll, Save and AsyncStatus, which this file never checks.
 */
using System;
using System.IO;
using System.Linq;
using VelroLor.Grammar.Common.CodeContext;


namespace VelroLor.Grammar.Entity.CSharp.Writer
{
    /// <summary>
    /// Holds only the static generator methods and keeps no fields, so calls with different
    /// contexts and entity names do not affect each other.
    /// </summary>
    public class BatchSupportWriter
    {
        /// <summary>
        /// Returns the Batch Support region for one entity as a string. Each line is built as
        /// spaces from PadLeft plus fixed text; with CurrentIndentationAmount 8 the first line is
        /// eight spaces then #region Batch Support. The result ends with #endregion and a trailing
        /// blank line, so callers can concatenate it with other sections directly. An entityName
        /// outside the ten cases throws before anything is returned.
        /// </summary>
        public static string GenerateSource( SourceCodeContext sourceCodeContext, string entityName )
        {
            // Output accumulates in memory and reaches the caller only through ToString at the
            // end, so a throw from the switch discards the partial region.
            var cSharpOutput = new StringWriter();

            // This copy is only read for the region markers and is never tabbed, so the #region
            // and #endregion lines share the same indentation.
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            // PadLeft on an empty string yields exactly CurrentIndentationAmount spaces; zero
            // gives no indent, and a negative amount would make PadLeft throw
            // ArgumentOutOfRangeException.
            cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "#region Batch Support" );
            cSharpOutput.WriteLine();

            // Matching is ordinal and case-sensitive on the whole string: AsyncEntity selects a
            // writer, while asyncEntity or a name with extra spaces reaches the default. Each
            // writer receives the caller's context rather than the local copy and makes its own
            // copy from it.
            switch ( entityName )
            {
                case "AsyncEntity":
                    WriteAsyncEntityMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncGroup":
                    WriteAsyncGroupMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncJob":
                    WriteAsyncJobMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncEntityConfig":
                    WriteAsyncEntityConfigMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncGroupConfig":
                    WriteAsyncGroupConfigMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncJobConfig":
                    WriteAsyncJobConfigMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncWorker":
                    WriteAsyncWorkerMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncMachine":
                    WriteAsyncMachineMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncProcessConfig":
                    WriteAsyncProcessConfigMethods( cSharpOutput, sourceCodeContext );
                    break;

                case "AsyncProcess":
                    WriteAsyncProcessMethods( cSharpOutput, sourceCodeContext );
                    break;

                default:
                    // Unknown names throw instead of producing an empty region, so a new batch
                    // entity needs both a case here and a writer below.
                    throw new ApplicationException( string.Format( "Invalid Batch entity '{0}'.", entityName ) );
            }

            // The writers leave no blank line after their last method; this one separates it from
            // #endregion.
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine("".PadLeft( newSourceCodeContext.CurrentIndentationAmount) + "#endregion" );
            cSharpOutput.WriteLine();

            return cSharpOutput.ToString();
        }

	/// <summary>
	/// Emits Create, LoadByObjectId and LoadByEntityName for AsyncEntity. Create fills an object
	/// initializer, starts the record as AsyncStatus.Pending, calls Save and returns the saved
	/// instance. Every emitted line is indented from the copy's current level, so the method body
	/// sits one step deeper than the signature and the initializer properties two steps deeper.
	/// </summary>
	private static void WriteAsyncEntityMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			// The signature and opening brace share one line; the matching closing brace is
			// written after the second DecreaseTab below.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncEntity Create( string entityName, int entityId, AsyncEntityConfig asyncEntityConfig ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncEntity = new AsyncEntity() {" );
			newSourceCodeContext.IncreaseTab();

			// Every initializer entry except the last ends with a comma; a property added here
			// must keep that pattern, or the emitted code will not compile.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityName = entityName," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityId = entityId," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "AsyncEntityConfig = asyncEntityConfig," );

			// This is the last initializer entry, written without a trailing comma. The tab drop
			// right after it puts the closing }; at the level of the var line.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Status = AsyncStatus.Pending" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			// Save runs before the return, so callers of the emitted Create receive an object that
			// has already been saved.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncEntity.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncEntity;" );

			// The second DecreaseTab returns to the signature level, so the closing brace aligns
			// with the method declaration and the next two methods start from that same level.
			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncEntity LoadByObjectId( string objectId ) {" );
			newSourceCodeContext.IncreaseTab();

			// SingleOrDefault in the emitted code yields null when no row matches and throws
			// InvalidOperationException when two or more rows share the ObjectId.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncEntity => asyncEntity.ObjectId == objectId );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncEntity LoadByEntityName( string entityName ) {" );
			newSourceCodeContext.IncreaseTab();

			// Uses the same lookup pattern keyed on EntityName; two entities with one name make
			// this throw rather than pick one.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncEntity => asyncEntity.EntityName == entityName );" );

			newSourceCodeContext.DecreaseTab();
			// No blank line follows the last method; GenerateSource adds it.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits three members for AsyncGroupConfig: a list loader by group config id, Create by name,
	/// and LoadByName. The list loader delegates to AsyncGroupConfigRepository and materializes the
	/// query with ToList, so the emitted method returns List&lt;AsyncEntityConfig&gt; and needs
	/// System.Collections.Generic in the target file.
	/// </summary>
	private static void WriteAsyncGroupConfigMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			// The emitted method is declared on AsyncGroupConfig but returns AsyncEntityConfig
			// items, which it takes from the repository for the given group config id.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static List<AsyncEntityConfig> LoadByAsyncGroupConfigId( int asyncGroupConfigId ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return AsyncGroupConfigRepository.QueryAllAsyncEntityConfigs( asyncGroupConfigId ).ToList();" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncGroupConfig Create( string name ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncGroupConfig = new AsyncGroupConfig() {" );
			newSourceCodeContext.IncreaseTab();

			// Name is the only initializer entry, so it carries no comma; adding a second property
			// means adding a comma here.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Name = name" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncGroupConfig.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncGroupConfig;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncGroupConfig LoadByName( string name ) {" );
			newSourceCodeContext.IncreaseTab();

			// SingleOrDefault returns null for an unknown name and throws if the name is not
			// unique.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncGroupConfig => asyncGroupConfig.Name == name );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits Create and LoadByObjectId for AsyncGroup. Create links the group to the given
	/// AsyncGroupConfig, sets it to Pending and saves it before returning; the config is assigned
	/// as passed, with no null check in the emitted code.
	/// </summary>
	private static void WriteAsyncGroupMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncGroup Create( AsyncGroupConfig asyncGroupConfig ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncGroup = new AsyncGroup() {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "AsyncGroupConfig = asyncGroupConfig," );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Status = AsyncStatus.Pending" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncGroup.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncGroup;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncGroup LoadByObjectId( string objectId ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncGroup => asyncGroup.ObjectId == objectId );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits Create and LoadByObjectId for AsyncJob. It follows the same initializer, Save and
	/// return shape as the group writer, with AsyncJobConfig as the only link and Pending as the
	/// starting status.
	/// </summary>
	private static void WriteAsyncJobMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncJob Create( AsyncJobConfig asyncJobConfig ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncJob = new AsyncJob() {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "AsyncJobConfig = asyncJobConfig," );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Status = AsyncStatus.Pending" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncJob.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncJob;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncJob LoadByObjectId( string objectId ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncJob => asyncJob.ObjectId == objectId );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits LoadAll, LoadByName and Create for AsyncJobConfig. LoadAll materializes QueryAll with
	/// ToList, so each call of the emitted method loads the full set at once. Create stores
	/// runAtTime as the string it receives, and the emitted code does no parsing.
	/// </summary>
	private static void WriteAsyncJobConfigMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static List<AsyncJobConfig> LoadAll() {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().ToList();" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncJobConfig LoadByName( string name ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncJobConfig => asyncJobConfig.Name == name );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncJobConfig Create( string name, string runAtTime ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncJobConfig = new AsyncJobConfig() {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "Name = name," );

			// Last entry, so it has no trailing comma.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "RunAtTime = runAtTime" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncJobConfig.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncJobConfig;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits LoadByName and Create for AsyncMachine. The lookup parameter is called name but is
	/// compared against MachineName. Create takes seven values, copies each into the property of
	/// the same name, then saves and returns the instance.
	/// </summary>
	private static void WriteAsyncMachineMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncMachine LoadByName( string name ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( machine => machine.MachineName == name );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncMachine Create( string machineName, int batchSize, int activeThreadCount, DateTime startTime, DateTime lastUpdateTime, int completedEventCount, int processingEventCount ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncMachine = new AsyncMachine() {" );
			newSourceCodeContext.IncreaseTab();

			// Properties are written in alphabetical order, not parameter order. The mapping is by
			// name, so reordering either list changes nothing as long as StartTime stays last
			// without a comma.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ActiveThreadCount = activeThreadCount," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "BatchSize = batchSize," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "CompletedEventCount = completedEventCount," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "LastUpdateTime = lastUpdateTime," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "MachineName = machineName," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ProcessingEventCount = processingEventCount," );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "StartTime = startTime" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncMachine.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncMachine;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits Create and LoadByEntityName for AsyncEntityConfig. Create's instanceId is an int?, so
	/// the emitted code can store a missing id as null. The other three values are copied as given,
	/// then the config is saved and returned.
	/// </summary>
	private static void WriteAsyncEntityConfigMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncEntityConfig Create( string entityName, bool isSingleThreaded, int? instanceId, string instanceDbScript ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncEntityConfig = new AsyncEntityConfig() {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityName = entityName," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "IsSingleThreaded = isSingleThreaded," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "InstanceId = instanceId," );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "InstanceDbScript = instanceDbScript" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncEntityConfig.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncEntityConfig;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncEntityConfig LoadByEntityName( string entityName ) {" );
			newSourceCodeContext.IncreaseTab();

			// Looks up by EntityName through SingleOrDefault: the result is null if absent, and
			// the call throws if the name is duplicated.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncEntityConfig => asyncEntityConfig.EntityName == entityName );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits the largest block, for AsyncWorker: a lazily cached AsyncUser, AddEntity to queue
	/// work, Process to run it, and three loaders. Unlike the other writers it also emits a private
	/// static field and property. Process is the only instance method here, and it reads EntityName
	/// and EntityId from the worker it runs on.
	/// </summary>
	private static void WriteAsyncWorkerMethods( TextWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			// This is the backing field for AsyncUser. Because it is static in the emitted class,
			// one cached User is shared by every worker instance.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private static User _asyncUser;" );
			cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private static User AsyncUser {" );
			newSourceCodeContext.IncreaseTab();

			// The first read queries the user whose username is Async and stores it, and later
			// reads return the stored object. Single makes the first read throw when no user, or
			// more than one, has that name; nothing is cached in that case, so the next read
			// queries again.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "get { return _asyncUser ?? ( _asyncUser = User.QueryAll().Single( user => user.Username == \"Async\" ) ); }" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();

			// The emitted AddEntity records one entity to process later and returns the new
			// worker's Id, read after Save, so callers get an int rather than the worker object.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static int AddEntity( string entityName, int entityId, DateTime effectiveDate ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncWorker = new AsyncWorker {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityName = entityName," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityId = entityId," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EffectiveDate = effectiveDate," );
			// Status is set through StatusId from AsyncStatus.Pending.Id, whereas the other
			// writers assign Status directly. Both execution times start as null.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "StatusId = AsyncStatus.Pending.Id," );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ExecutionStart = null," );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ExecutionEnd = null" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncWorker.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncWorker.Id;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void Process() {" );
			newSourceCodeContext.IncreaseTab();

			// Process rebuilds the target entity from the stored EntityName and EntityId via
			// EntityFactory, then runs its scheduled events as AsyncUser. The first Process call
			// therefore also triggers the user lookup above.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var entity = EntityFactory.CreatePopulatedEntity( EntityName, EntityId );" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "entity.ExecuteScheduledEvents( AsyncUser );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static List<AsyncWorker> LoadBatch( int asyncMachineId, int maximumItemCount ) {" );
			newSourceCodeContext.IncreaseTab();

			// Batch selection is left to AsyncWorkerRepository.QueryAllBatch with the machine id
			// and item limit; this method only materializes the result.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return AsyncWorkerRepository.QueryAllBatch( asyncMachineId, maximumItemCount ).ToList();" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncWorker LoadByAsyncId( int asyncId ) {" );
			newSourceCodeContext.IncreaseTab();

			// Matches on Id, the value AddEntity returns, so the result of AddEntity can be passed
			// straight to LoadByAsyncId.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncWorker => asyncWorker.Id == asyncId );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
			cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static List<AsyncWorker> LoadByStatus( int statusId ) {" );
			newSourceCodeContext.IncreaseTab();

			// The first ToList loads every worker. The filter on Status.Id then runs in memory
			// over that list, and the second ToList copies the matches.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().ToList().Where( asyncWorker => asyncWorker.Status.Id == statusId ).ToList();" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits Create and LoadByNameProperties for AsyncProcessConfig, keyed by the pair of entity
	/// name and process name. It takes StringWriter rather than TextWriter, so it accepts only the
	/// writer type that GenerateSource creates.
	/// </summary>
	private static void WriteAsyncProcessConfigMethods( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncProcessConfig Create( string entityName, string processName ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var asyncProcessConfig = new AsyncProcessConfig() {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EntityName = entityName," );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ProcessName = processName" );
			newSourceCodeContext.DecreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "asyncProcessConfig.Save();" );
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return asyncProcessConfig;" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncProcessConfig LoadByNameProperties( string entityName, string processName ) {" );
			newSourceCodeContext.IncreaseTab();

			// Both names must match. The same process name under two entity names gives two
			// distinct configs, but a repeated pair makes SingleOrDefault throw.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncProcessConfig => asyncProcessConfig.EntityName == entityName && asyncProcessConfig.ProcessName == processName );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}

	/// <summary>
	/// Emits LoadByObjectId and the instance method RunProcess for AsyncProcess. Like the process
	/// config writer, it requires a StringWriter.
	/// </summary>
	private static void WriteAsyncProcessMethods( StringWriter cSharpOutput, SourceCodeContext sourceCodeContext )
	{
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static AsyncProcess LoadByObjectId( string objectId ) {" );
			newSourceCodeContext.IncreaseTab();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return QueryAll().SingleOrDefault( asyncProcess => asyncProcess.ObjectId == objectId );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
                        cSharpOutput.WriteLine();

			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public void RunProcess() {" );
			newSourceCodeContext.IncreaseTab();

			// RunProcess passes the record's ProcessName to EventProcess.ExecuteImmediate with
			// null as the second argument.
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "EventProcess.ExecuteImmediate( ProcessName, null );" );

			newSourceCodeContext.DecreaseTab();
			cSharpOutput.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
	}
    }
}
