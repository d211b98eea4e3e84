/*
 * Generates the C# source of a per-project EntityRepository class and writes it to disk.
 * OutputClass builds the target path from the context's output path and project name, asks
 * GenerateSource for the text, and passes both to FileWriter. GenerateSource appends the emitted
 * text line by line to a StringWriter and tracks indentation through IncreaseTab and DecreaseTab
 * on a copied context, so each opened block must be matched by a decrease before its closing brace
 * is written. The emitted class stores and removes entities inside transactions, writes
 * intersection-table history rows, and keeps per-context removal records in a static dictionary. A
 * small DeletedIntersectionTableEntry data class follows it in the same namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    /// <summary>
    /// This class is used to output a class file which contains the write/store methods for all entity repositories
    /// </summary>
    public class EntityRepositoryWriter {
        /// <summary>
        /// This method will output a file named EntityRepository.cs
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path is joined with hard-coded backslashes, so OutputPath "C:\Out" and
            // ProjectName "Shop" give "C:\Out\Library\Shop\Repository\EntityRepository.cs". The
            // file name is fixed, so each run for the same project targets the same file.
            var fullyQualifiedFileName = string.Format( "{0}\\Library\\{1}\\Repository\\EntityRepository.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
            // The whole class is generated in memory first, so nothing reaches the file if
            // generation throws.
            var s = GenerateSource( sourceCodeContext );

            // FileWriter receives the complete text in one call; what it does with an existing
            // file is decided there.
            FileWriter.Write( fullyQualifiedFileName, s );
        }


        /// <summary>
        /// This method will generate the source code for the EntityRepository.cs entity class
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            // All emitted text collects in this StringWriter, and ToString at the end returns it
            // as one string.
            var sw = new StringWriter();
            // Indentation changes below go through sc, the object CreateCopy returned, and not
            // through sourceCodeContext itself, so the caller's context is not the one being
            // tabbed in and out.
            var sc = sourceCodeContext.CreateCopy();

            // Namespaces and Usings
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System;" );
            // The "".PadLeft(...) prefix turns the current indentation amount into that many
            // spaces, so an amount of 4 gives four leading spaces. At this point the amount is
            // whatever the copied context started with.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.Collections.Concurrent;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.IO;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.Globalization;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.Linq;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.Threading;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using System.Transactions;" );
            // Blank lines only group the emitted using directives: system namespaces first, then
            // framework namespaces, then data extensions, then the project's own model namespace.
            sw.WriteLine();

            // These usings bring in the event, model, configuration, exception and repository
            // types that the generated methods reference, such as EventRegistration, BaseEntity,
            // ConcurrencyException and DbContextManager.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Repository;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Core.CustomException;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using VelroLor.Data;" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using Microsoft.Data.Extensions;" );
            sw.WriteLine();

            // The prefix and the pattern are concatenated before WriteLine sees them, so the whole
            // string is a format pattern and {0} becomes the project name, e.g. "using
            // Shop.Model;".
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using {0}.Model;", sc.Project.ProjectName );
            sw.WriteLine();

            // Add using statements for model namespaces
            var existingNamespaces = new List<string>() { sc.Project.ProjectName, "VelroLor.Core.Common" };

            // Duplicates are suppressed by adding each emitted namespace to existingNamespaces.
            // For provided namespaces A, Shop, A, B in project Shop, only "using A.Model;" and
            // "using B.Model;" are written.
            foreach( var namespaceName in sourceCodeContext.Project.RenravelProvidedQualifiedNames ) {
                if( !existingNamespaces.Contains( namespaceName.Namespace ) ) {
                    sw.WriteLine( "using {0}.Model;", namespaceName.Namespace );
                    existingNamespaces.Add( namespaceName.Namespace );
                }
            }

            // Namespaces
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "namespace {0}.Repository {{", sc.Project.ProjectName );
            // From here on, every emitted line inside the namespace is indented one step deeper;
            // the matching DecreaseTab comes just before the namespace's closing brace at the end.
            sc.IncreaseTab();

            // Class Decleration
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public class EntityRepository {" );

            // Raises indentation to the class-body level. Each emitted method below returns to
            // this level after its closing brace, which keeps the later members aligned.
            sc.IncreaseTab();
            sw.WriteLine();

            // ExecuteCompexQuery Method
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "#region ComplexQuerySupport" );
            sw.WriteLine();

            // The emitted ExecuteComplexQuery wraps a raw SQL string and a caller-supplied
            // materializer in a CustomSqlDbQueryProvider and returns it as an IQueryable over
            // TEntity, restricted to BaseEntity types.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public static IQueryable<TEntity> ExecuteComplexQuery<TEntity>( Materializer<TEntity> customMaterializer, string complexQuerySql ) where TEntity : BaseEntity {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var provider = new CustomSqlDbQueryProvider<TEntity>( customMaterializer, complexQuerySql );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return new CustomIQueryAble<TEntity>( provider );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "#endregion" );
            sw.WriteLine();

            // Store Method (single item)
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public static TEntity Store<TEntity>( TEntity entity, EventRegistration eventRegistration ) where TEntity : BaseEntity {" );
            sc.IncreaseTab();
            // Queries stay blocked from here until the finally block re-enables them, so they are
            // re-enabled whether the store succeeds or throws.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            // Resetting first means the context obtained inside the transaction is a fresh one
            // rather than one left over from earlier work on the thread.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine();

            // Files are stored before the transaction opens. The catch blocks call RollbackFiles
            // to undo this step when anything in the try fails.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ALDENORFileRepository.StoreFiles();" );
            sw.WriteLine();

            // The returned registration replaces the argument, so later steps work on the instance
            // that PrepareEventRegistration loaded and refilled rather than on the one passed in.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration = PrepareEventRegistration( eventRegistration );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var transactionOptions = new TransactionOptions {" );
            sc.IncreaseTab();
            // A zero Timeout is read by System.Transactions as no timeout of its own, bounded only
            // by its configured maximum. ReadCommitted sets the isolation level for the ambient
            // transaction.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "Timeout = TimeSpan.Zero, IsolationLevel = IsolationLevel.ReadCommitted" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "};" );
            sw.WriteLine();

            // TransactionScopeOption.Required joins an ambient transaction if one exists and
            // creates one otherwise. If Complete is never reached, disposing the scope does not
            // commit.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( var transactionScope = new TransactionScope( TransactionScopeOption.Required, transactionOptions ) ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "try {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( var dbContext = DbContextManager.GetThreadSafeContext() ) {" );
            sc.IncreaseTab();
            // The entity's changes are applied to the context and then saved before the
            // intersection rows are deleted. Event registration update, intersection history and
            // entity history follow in that order.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.ApplyEntityChanges( entity, eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.SaveEntityChanges( eventRegistration );" );
            // Only the entries whose Operation is "Delete" lead to SQL deletes here; entries
            // marked "Insert" are passed over by DeleteIntersectionTableEntries.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DeleteIntersectionTableEntries( eventRegistration.EventInformation.IntersectionTableEntries );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EventRegistration.Update( eventRegistration );" );
            // Passing false keeps each entry's own Operation in the history rows. This call also
            // removes processed entries from the registration's IntersectionTableEntries list and
            // flushes this context's removal records.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "PersistIntersectionHistoryTableEntries( eventRegistration.EventInformation.IntersectionTableEntries, eventRegistration.EventRegistrationId, false );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.ResetEntities( eventRegistration );" );
            // StoreHistory resets the thread's context and saves the histories through a new one,
            // after the intersection history above has been written.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "StoreHistory( eventRegistration );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            // A concurrency failure is rethrown unchanged after undoing the stored files, so
            // callers can catch ConcurrencyException itself rather than a wrapper.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( ConcurrencyException ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ALDENORFileRepository.RollbackFiles();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( Exception exception ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ALDENORFileRepository.RollbackFiles();" );
            // The message names the runtime type, so storing a Customer gives "Error storing
            // Customer.", with the original exception kept as InnerException.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error storing {0}.\", entity.GetType().Name );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            // This finally sits inside the using of the transaction scope, so it runs before
            // Complete is reached and also on the paths where an exception leaves the method.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "finally {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesAllowed();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();
            // Complete is only reached when the try ran without throwing, because both catch
            // blocks rethrow. On failure the scope is disposed without Complete and the work done
            // in it is not committed.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "transactionScope.Complete();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return entity;" );

            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // Store Method (list of items)
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public static List<TEntity> StoreList<TEntity>( List<TEntity> entities, EventRegistration eventRegistration ) where TEntity : BaseEntity {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ALDENORFileRepository.StoreFiles();" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration = PrepareEventRegistration( eventRegistration );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var transactionOptions = new TransactionOptions {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "Timeout = TimeSpan.Zero, IsolationLevel = IsolationLevel.ReadCommitted" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "};" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( var transactionScope = new TransactionScope( TransactionScopeOption.Required, transactionOptions ) ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "try {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( var dbContext = DbContextManager.GetThreadSafeContext() ) {" );
            sc.IncreaseTab();
            // ApplyEntityChanges and SaveEntityChanges run once per entity, so a list of three
            // entities makes three save calls in the same context and transaction.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "foreach( var entity in entities ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.ApplyEntityChanges( entity, eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.SaveEntityChanges( eventRegistration );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();
            // Unlike Store, entity histories are prepared and saved on this same context right
            // after the loop, and this happens before the intersection deletes and the event
            // update.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.ResetEntities( eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.PrepareEntityHistoriesForStore( eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.SaveChanges();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DeleteIntersectionTableEntries( eventRegistration.EventInformation.IntersectionTableEntries );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EventRegistration.Update( eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "PersistIntersectionHistoryTableEntries( eventRegistration.EventInformation.IntersectionTableEntries, eventRegistration.EventRegistrationId, false );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( ConcurrencyException ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ALDENORFileRepository.RollbackFiles();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( Exception exception ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ALDENORFileRepository.RollbackFiles();" );
            // The type named here is that of the list, not of its items, so a List<Customer> gives
            // "Error storing List`1.".
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error storing {0}.\", entities.GetType().Name );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "finally {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesAllowed();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "transactionScope.Complete();" );
            // The same list instance that was passed in is returned after Complete.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return entities;" );

            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // Remove Method section
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public static TEntity Remove<TEntity>( TEntity entity, ref EventRegistration eventRegistration ) where TEntity : BaseEntity {" );
            sc.IncreaseTab();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Create encompassing Transaction" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var transactionScope = CreateTransaction();" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Wrap removal operation within the encompassing Transaction" );
            // The scope is disposed at the end of this using; it commits only if the overload
            // returns without throwing and Complete is then called.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( transactionScope ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "Remove( entity, ref eventRegistration, transactionScope );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "transactionScope.Complete();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return null;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();

            // Remove Method with TransactionScope parameter
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public static TEntity Remove<TEntity>( TEntity entity, ref EventRegistration eventRegistration, TransactionScope transactionScope ) where TEntity : BaseEntity {" );
            sc.IncreaseTab();
            // As in Store, queries are blocked and the context is reset before the work; the
            // finally below reverses both. No file store or file rollback takes place on this
            // path.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesNotAllowed();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration = PrepareEventRegistration( eventRegistration );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "try {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( var dbContext = DbContextManager.GetThreadSafeContext() ) {" );
            sc.IncreaseTab();
            // Changes are applied before RemoveEntity so the context tracks the entity in its
            // current state when removal is requested. The event update, intersection history and
            // entity history follow.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.ApplyEntityChanges( entity, eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.RemoveEntity( entity, eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EventRegistration.Update( eventRegistration );" );
            // This path does not call DeleteIntersectionTableEntries. It still writes intersection
            // history and flushes this context's removal records through
            // PersistIntersectionHistoryTableEntries.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "PersistIntersectionHistoryTableEntries( eventRegistration.EventInformation.IntersectionTableEntries, eventRegistration.EventRegistrationId, false );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "StoreHistory( eventRegistration );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            // ConcurrencyException passes through unwrapped; every other exception is wrapped with
            // the entity's type name, e.g. "Error removing Customer.".
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( ConcurrencyException ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( Exception exception ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error removing {0}.\", entity.GetType().Name );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "finally {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "RepositoryStatus.SetToQueriesAllowed();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return null;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();

            // Create Transaction Method
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "protected static TransactionScope CreateTransaction() {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Set Options" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var transactionOptions = new TransactionOptions {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "Timeout = TimeSpan.Zero, IsolationLevel = IsolationLevel.ReadCommitted" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "};" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Return new Transaction" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return new TransactionScope( TransactionScopeOption.Required, transactionOptions );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // Remove relationship records from intersection tables.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "protected static void RemoveIntersectionTableEntries( string intersesctionTableName, string firstIdColumnName, int firstIdValue, string secondIdColumnName, int eventRegistrationId ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Record history for records about to be deleted" );
            // Each "]" in the table name gets "History" placed before it, so the history table
            // name is derived from the intersection table name rather than passed in.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var historyTableName = intersesctionTableName.Replace( \"]\", \"History]\" );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var historyInsertSql = string.Format( \"INSERT INTO {0} ( {1}, {2}, WrittenByEventRegistrationId, Operation )\", historyTableName, firstIdColumnName, secondIdColumnName );" );
            // The statement is assembled in four steps. With history table H, table [T], columns
            // OrderId and ProductId, value 7 and event 42 it reads "INSERT INTO H ( OrderId,
            // ProductId, WrittenByEventRegistrationId, Operation ) SELECT OrderId, ProductId, 42
            // AS WrittenByEventRegistrationId, 'Delete' AS Operation from [T] WHERE OrderId = 7;".
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "historyInsertSql = string.Format( \"{0} SELECT {1}, {2}, {3} AS WrittenByEventRegistrationId, 'Delete' AS Operation\", historyInsertSql, firstIdColumnName, secondIdColumnName, eventRegistrationId );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "historyInsertSql = string.Format( \"{0} from {1}\", historyInsertSql, intersesctionTableName );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "historyInsertSql = string.Format( \"{0} WHERE {1} = {2};\", historyInsertSql, firstIdColumnName, firstIdValue );" );
            // The history copy must run before the delete below; run afterwards, its SELECT would
            // find no rows left to copy.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EntityDbContext.ExecuteDirectSql( historyInsertSql );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Delete intersection table records" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var deleteStatementSQL = string.Format( \"DELETE FROM {0} WHERE {1} = {2};\", intersesctionTableName, firstIdColumnName, firstIdValue );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EntityDbContext.ExecuteDirectSql( deleteStatementSQL );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Add information to DeletedIntersectionTableEntries to protect against user removing an entity from a list and deleting it from the database in one transaction." );
            // GetOrAdd returns this context's bag, creating an empty one the first time. The
            // removal is stored under the ConstructTableName form of the table name because
            // CanWriteDeleteEntry compares against that same form.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var threadSafeCollection = DeletedIntersectionTableEntries.GetOrAdd( GetContextKey(), new ConcurrentBag<DeletedIntersectionTableEntry>() );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "threadSafeCollection.Add( new DeletedIntersectionTableEntry {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ColumnName = firstIdColumnName," );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ColumnValue = firstIdValue," );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EventRegistrationId = eventRegistrationId," );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "TableName = ConstructTableName( intersesctionTableName )" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "} );" );

            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // PrepareEventRegistration method
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static EventRegistration PrepareEventRegistration( EventRegistration eventRegistration ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var executedDate = eventRegistration.ExecutedDate;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var executedByUserId = eventRegistration.ExecutedByUserId;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var executionStartTime = eventRegistration.ExecutionStartTime;" );

            // The XML is written and then restored before the entity details are read, so the
            // captured values are those present after RestoreEventInformation.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.EventInformationXml = eventRegistration.EventInformation.SerializeToXml();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.RestoreEventInformation();" );

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var entityName = eventRegistration.EventInformation.EntityName;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var entityId = eventRegistration.EventInformation.EntityId;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var entityObjectId = eventRegistration.EventInformation.EntityObjectId;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var impactedTables = eventRegistration.EventInformation.ImpactedTables;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var intersectionTableEntries = eventRegistration.EventInformation.IntersectionTableEntries;" );

            // Load replaces the local reference; only the fields captured above carry over from
            // the instance that was passed in.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration = EventRegistration.Load( eventRegistration.EventRegistrationId );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.ExecutedDate = executedDate;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.ExecutedByUserId = executedByUserId;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.ExecutionStartTime = executionStartTime;" );

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.EventInformation.EntityName = entityName;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.EventInformation.EntityId = entityId;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.EventInformation.EntityObjectId = entityObjectId;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.EventInformation.ImpactedTables = impactedTables;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "eventRegistration.EventInformation.IntersectionTableEntries = intersectionTableEntries;" );

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return eventRegistration;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // StoreHistory method
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static void StoreHistory( EventRegistration eventRegistration ) {" );
            sc.IncreaseTab();
            // Resetting here means the history save does not run on the context used for the
            // entity changes.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "try {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "using( var dbContext = DbContextManager.GetThreadSafeContext() ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.PrepareEntityHistoriesForStore( eventRegistration );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "dbContext.SaveChanges();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "catch( Exception exception ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var errorMessage = string.Format( \"Error storing History changes.\" );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "throw new ApplicationException( errorMessage, exception );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // DeleteIntersectionTableEntries method
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static void DeleteIntersectionTableEntries( IEnumerable<IntersectionTableEntry> intersectionTableEntries ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "foreach( var intersectionTableEntry in intersectionTableEntries.Where( deletedEntry => deletedEntry.Operation == \"Delete\" ) ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Create Delete Statement" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var deleteStatement = string.Format( \"DELETE FROM {0} WHERE {1} = {2} AND {3} = {4};\", intersectionTableEntry.TableName, intersectionTableEntry.LeftColumnName, intersectionTableEntry.LeftColumnValue, intersectionTableEntry.RightColumnName, intersectionTableEntry.RightColumnValue );" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Execute Delete Statement" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EntityDbContext.ExecuteDirectSql( deleteStatement );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // The emitted ResetDbContext exposes the thread context reset to callers outside the
            // class.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public static void ResetDbContext() {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DbContextManager.ResetThreadSafeContext();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // Persist Intersection Table changes
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "internal static void PersistIntersectionHistoryTableEntries( List<IntersectionTableEntry> intersectionTableEntries, int eventRegistrationId, bool isReversal ) {" );
            sc.IncreaseTab();
            // Composite keys of rows already written in this call; the list is local, so
            // duplicates are only detected within one call.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var alreadyPersistedIntersectionTableEntries = new List<string>();" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var previousFullyQualifiedTableName = string.Empty;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var tableName = string.Empty;" );
            // The bag is fetched once and passed to CanWriteDeleteEntry for each entry, so
            // removals recorded earlier in the same context are seen here.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var threadSafeCollection = DeletedIntersectionTableEntries.GetOrAdd( GetContextKey(), new ConcurrentBag<DeletedIntersectionTableEntry>() );" );
            sw.WriteLine();

            // Entries with a zero value on either side are neither written nor removed from the
            // list. ToList takes a snapshot because the loop removes items from
            // intersectionTableEntries, which would break enumeration of the live list.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "foreach( var intersectionTableEntry in intersectionTableEntries.Where( tableEntry => tableEntry.LeftColumnValue != 0 && tableEntry.RightColumnValue != 0 ).ToList() ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var currentFullyQualifiedTableName = intersectionTableEntry.TableName;" );
            // The history table name is only rebuilt when the table name changes from the previous
            // entry, so runs of entries for one table call ConstructTableName once.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "if( currentFullyQualifiedTableName != previousFullyQualifiedTableName ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "tableName = ConstructTableName( currentFullyQualifiedTableName );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "previousFullyQualifiedTableName = currentFullyQualifiedTableName;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Protect against users removing an entity from a list and deleting it from the database in one transaction." );
            // Insert entries are always eligible. A Delete entry is written only when no removal
            // was recorded for the same history table, event and column value, since
            // RemoveIntersectionTableEntries has already written history for that removal.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "if( intersectionTableEntry.Operation == \"Insert\" || CanWriteDeleteEntry( intersectionTableEntry, threadSafeCollection, eventRegistrationId, tableName ) ) {" );
            sc.IncreaseTab();
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Create composit key to protect against duplicate intersection table entries" );
            // With left value 7, right value 3, event 42 and table [dbo].[OrderItemHistory] the
            // key is "7.3.42.[dbo].[OrderItemHistory]", so the same pair repeated in one call
            // yields a single history row.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var intersectionId = intersectionTableEntry.LeftColumnValue + \".\" + intersectionTableEntry.RightColumnValue + \".\" + eventRegistrationId + \".\" + tableName;" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "if( !alreadyPersistedIntersectionTableEntries.Contains( intersectionId ) ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "alreadyPersistedIntersectionTableEntries.Add( intersectionId );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "string operation = null;" );
            // On reversal Delete becomes Insert and Insert becomes Delete. Any other operation
            // value leaves operation null, and string.Format then writes it as an empty string,
            // giving @3=N''.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "if( isReversal ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "switch( intersectionTableEntry.Operation ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "case \"Delete\":" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "operation = \"Insert\";" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "break;" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "case \"Insert\":" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "operation = \"Delete\";" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "break;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "else {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "operation = intersectionTableEntry.Operation;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Create Insert Statement" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var insertStatment = new StringWriter();" );
            // The statement runs through sp_executesql with the four values bound as parameters;
            // the table and column names are formatted into the text and wrapped in square
            // brackets.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "insertStatment.WriteLine( \"exec sp_executesql N'INSERT {0}([{1}], [{2}], [WrittenByEventRegistrationId], [Operation])\", tableName, intersectionTableEntry.LeftColumnName, intersectionTableEntry.RightColumnName );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "insertStatment.WriteLine( \"VALUES (@0, @1, @2, @3)\" );" );
            // For values 7 and 3, event 42 and operation Insert the parameter part reads "',N'@0
            // int,@1 int, @2 int, @3 nvarchar(max)',@0=7,@1=3,@2=42,@3=N'Insert'".
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "insertStatment.Write( \"',N'@0 int,@1 int, @2 int, @3 nvarchar(max)',@0={0},@1={1},@2={2},@3=N'{3}'\", intersectionTableEntry.LeftColumnValue, intersectionTableEntry.RightColumnValue, eventRegistrationId, operation );" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Execute Insert Statement" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "EntityDbContext.ExecuteDirectSql( insertStatment.ToString() );" );

            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            // Removal happens for every entry that reaches this point, including entries skipped
            // by the eligibility or duplicate checks, so the caller's list keeps only the
            // zero-valued entries.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "intersectionTableEntries.Remove( intersectionTableEntry );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            // The removal records of this context are dropped after the loop, so they only affect
            // the history written in this call.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "FlushDeletedIntersectionTableEntries();" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // The emitted ConstructTableName strips all square brackets, splits at the first
            // period, and returns "[schema].[tableHistory]". "[dbo].[OrderItem]" becomes
            // "dbo.OrderItem" and then "[dbo].[OrderItemHistory]". A name with no period gives
            // IndexOf -1, and Substring then throws.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static string ConstructTableName( string currentFullyQualifiedTableName ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "currentFullyQualifiedTableName = currentFullyQualifiedTableName.Replace( \"[\", string.Empty ).Replace( \"]\", string.Empty );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var locationOfPeriod = currentFullyQualifiedTableName.IndexOf( '.' );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var schemaName = currentFullyQualifiedTableName.Substring( 0, locationOfPeriod );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var tableName = currentFullyQualifiedTableName.Substring( locationOfPeriod + 1 );" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return string.Format( \"[{0}].[{1}History]\", schemaName, tableName );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // The emitted CanWriteDeleteEntry returns true when no recorded removal in the bag
            // matches the entry. With a removal recorded as OrderId 7 for [dbo].[OrderItemHistory]
            // and event 42, an entry with left OrderId 7 for the same table and event returns
            // false.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static bool CanWriteDeleteEntry( IntersectionTableEntry intersectionTableEntry, ConcurrentBag<DeletedIntersectionTableEntry> threadSafeCollection, int eventRegistrationId, string tableName ) {" );
            sc.IncreaseTab();
            // The column-name test and the column-value test must match on the same side. A
            // recorded removal on the left column matches an entry only through its left value.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return !threadSafeCollection.Any( entry => entry.TableName == tableName && entry.EventRegistrationId == eventRegistrationId" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "&& ( ( entry.ColumnName == intersectionTableEntry.LeftColumnName && entry.ColumnValue == intersectionTableEntry.LeftColumnValue )" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "|| ( entry.ColumnName == intersectionTableEntry.RightColumnName && entry.ColumnValue == intersectionTableEntry.RightColumnValue ) ) );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // The emitted GetPropertyChanges hands the id, property name and table name straight
            // to PropertyChangeDetailRepository.QueryAll and returns its list.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "protected static List<PropertyChangeDetail> GetPropertyChanges( int id, string propertyName, string tableName ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return PropertyChangeDetailRepository.QueryAll( id, propertyName, tableName );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "#region Deleted Intersection Table Entries section" );
            sw.WriteLine();

            // Static and shared by all threads; each context key maps to its own bag, and the
            // concurrent types let several threads add and remove keys and items at once.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static readonly ConcurrentDictionary<string, ConcurrentBag<DeletedIntersectionTableEntry>> DeletedIntersectionTableEntries = new ConcurrentDictionary<string, ConcurrentBag<DeletedIntersectionTableEntry>>();" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// Guarantee each thread is assigned and carries a unique context key value" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// </summary>" );
            // ThreadStatic gives each thread its own copy of _contextKey, so a key cached on one
            // thread is never read by another.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "[ThreadStatic]" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static string _contextKey;" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// Returns a ContextKey appropriate for the current context of execution" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// <returns>A value which can be used to uniquely identify an execution context</returns>" );
            // In a web context with a session, the session id is returned on each call and is not
            // cached. Otherwise the managed thread id, e.g. "12", is stored in _contextKey and
            // returned. Outside a web context that value is computed once per thread and then
            // reused.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static string GetContextKey() {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "var isInWebContext = IsInWebContext();" );
            // Inside a web context this branch is always taken, so without a session the thread id
            // is recomputed on each call rather than read from the cache.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "if( string.IsNullOrEmpty( _contextKey ) || isInWebContext ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "if( isInWebContext && ContextHelper.HttpContext.Session != null ) {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Use the http SessionID if we are operating in a stateful web context" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return ContextHelper.HttpContext.Session.Id;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "else {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "// Use the ManagedThreadId as the context key" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "_contextKey = Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return _contextKey;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// <summary>" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// Determine whether the code is running within the context of an HttpRequest" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "///" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// </summary>" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static bool IsInWebContext() {" );
            sc.IncreaseTab();
            // Web context here means only that ContextHelper.HttpContext is not null;
            // GetContextKey checks the session separately.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "return ContextHelper.HttpContext != null;" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // Discards the removal records for the current context key.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "private static void FlushDeletedIntersectionTableEntries() {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "ConcurrentBag<DeletedIntersectionTableEntry> threadSafeCollection;" );
            // TryRemove returns the bag through the out variable, which is then left unused; a key
            // with no entry is simply not removed, so flushing an empty context does no harm.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "DeletedIntersectionTableEntries.TryRemove( GetContextKey(), out threadSafeCollection );" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "#endregion" );

            // close bracket for class
            sc.DecreaseTab();
            // This brace closes EntityRepository, so the DeclaredIntersection data class below
            // sits beside it in the namespace rather than nested inside it.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // Declare class
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "internal class DeletedIntersectionTableEntry {" );
            sc.IncreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public string ColumnName { get; set; }" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public int ColumnValue { get; set; }" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public int EventRegistrationId { get; set; }" );
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "public string TableName { get; set; }" );
            sc.DecreaseTab();
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );

            // Close namespace
            sc.DecreaseTab();
            // Closing the namespace brings indentation back to the level the copied context
            // started at, provided every IncreaseTab above has its DecreaseTab.
            sw.WriteLine( "".PadLeft( sc.CurrentIndentationAmount ) + "}" );
            sw.WriteLine();

            // The result is the complete source text, which OutputClass writes to
            // EntityRepository.cs.
            return sw.ToString();
        }

    }
}
