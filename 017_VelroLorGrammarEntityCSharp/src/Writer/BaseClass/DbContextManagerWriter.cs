/*
 * Generates the C# source of an internal DbContextManager class and saves it in the project's
 * Repository folder. OutputClass builds the target path, gets the text from GenerateSource, and
 * passes both to FileWriter.Write. GenerateSource writes each line into a StringWriter and puts
 * spaces in front of it from a copied code context, raising and lowering that context's
 * indentation around every block. The generated class keeps a static dictionary of EntityDbContext
 * instances keyed by GetContextKey and guarded by AcquireLock/ReleaseLock. It creates an instance
 * on a key's first use, restarts an idle stopwatch each time the key is used again, and disposes
 * entries that have been idle for more than 600 seconds.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	/// <summary>
	/// Writes the DbContextManager class
	/// </summary>
	public class DbContextManagerWriter {

		#region Public Methods

		/// <summary>
		/// Public entry point. It works out the output path, builds the whole source text in
		/// memory, and only then hands it to FileWriter.Write, so nothing is written if generation
		/// throws.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {

			// The separators are fixed backslashes. For example, OutputPath "out" and ProjectName
			// "Shop" give "out\Library\Shop\Repository\DbContextManager.cs". The same ProjectName
			// also becomes the generated namespace prefix.
			var pathName = string.Format( @"{0}\Library\{1}\Repository\DbContextManager.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

			var source = GenerateSource( sourceCodeContext );

			FileWriter.Write( pathName, source );
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Returns the complete text of the generated file. Each opening brace is preceded or
		/// followed by IncreaseTab and each closing brace by DecreaseTab. Keep these pairs balanced
		/// when adding blocks, or every later line is indented wrongly.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			// WriteLine appends Environment.NewLine after every line, so the generated file uses
			// the platform's line endings.
			var output = new StringWriter();
			// All IncreaseTab and DecreaseTab calls below go through this copy, not the
			// sourceCodeContext argument.
			var internalCodeContext = sourceCodeContext.CreateCopy();

			// "".PadLeft(n) yields n spaces. For example, an indentation amount of 4 puts four
			// spaces before "using System;". A negative amount would make PadLeft throw
			// ArgumentOutOfRangeException.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using System;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using System.Configuration;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using System.Diagnostics;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
			output.WriteLine();

			// This overload treats its string as a composite format, so the literal brace has to
			// be doubled as "{{". Lines written without a format argument, such as the class
			// declaration below, keep single braces as they are.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "namespace {0}.Repository {{", internalCodeContext.Project.ProjectName );
			internalCodeContext.IncreaseTab();

			// The generated doc comments are fixed text and do not vary with the project.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///  Internal class used to ensure each executing Thread receives a unique Database instance" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// The generated class derives from EFDbContextManager, which is where GetContextKey,
			// AcquireLock and ReleaseLock have to come from, since the generated class does not
			// declare them.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "internal class DbContextManager : EFDbContextManager {" );
			internalCodeContext.IncreaseTab();

			// Static, so one dictionary is shared by every caller in the process. Every read or
			// write of it in the generated methods happens between AcquireLock and ReleaseLock.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private static readonly Dictionary<string, ContextInstance> ContextInstances = new Dictionary<string, ContextInstance>();" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///  Returns a thread-safe instance of EntityDbContext" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// <returns>An instance of {Database}</returns>" );
			// The generated method first gets the key, then makes sure an entry exists or has its
			// timer refreshed, and only then reads the entry. Reordering these steps would read
			// before the entry is created.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "public static EntityDbContext GetThreadSafeContext() {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Grab the context key" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Set the ContextKey Instance" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "SetContextInstance( contextKey );" );
			output.WriteLine();

			// The indexer relies on SetContextInstance having just added or refreshed the entry
			// for this key, and reads it under the lock.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "try {" );
			internalCodeContext.IncreaseTab();
			// The read sits inside try so that the finally block releases the lock even if the
			// indexer throws.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "return ContextInstances[contextKey].DBContext;" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "finally {" );
			internalCodeContext.IncreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();


			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///  Resets the state of the ContextKey Context instance" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "///" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Public counterpart to GetThreadSafeContext for discarding the current key's context
			// on demand, without waiting for the idle purge.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "public static void ResetThreadSafeContext() {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Grab the context key" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Reset the Context instance" );
			// Disposes and drops this thread's context, so the next GetThreadSafeContext call
			// builds a fresh one. The key is checked under the lock, so if this key has no
			// instance the call does nothing, and resetting twice is harmless.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ImmediatelyRemoveContextInstance( contextKey );" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();


			// Creates an instance on a key's first use, otherwise refreshes its idle timer. The
			// lock for the ContainsKey check here is released before AddContextInstance runs, so
			// AddContextInstance checks again.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private static void SetContextInstance( string contextKey ) {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			// Only the lookup is done under the lock, so the lock is not held while an
			// EntityDbContext is constructed.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var hasContextInstance = ContextInstances.ContainsKey( contextKey );" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// If necessary, create a new instance of EntityDbContext" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "if ( !hasContextInstance ) {" );
			internalCodeContext.IncreaseTab();

			// The directives are written with leading spaces, which C# allows before #if, #elif
			// and #endif. The branch is therefore chosen when the generated project is compiled,
			// not when this writer runs.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "#if NET472" );
			internalCodeContext.IncreaseTab();
			// The escaped \" sequences become plain quotes in the output. For NET472 the
			// connection string is read from the configuration entry named EntityDbContext. For
			// NET5_0 it comes from AppSettings.Instance.ConnectionString.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var dbContext = new EntityDbContext( ConfigurationManager.ConnectionStrings[\"EntityDbContext\"].ConnectionString );" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "#elif NET5_0" );
			internalCodeContext.IncreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var dbContext = new EntityDbContext( AppSettings.Instance.ConnectionString );" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "#endif" );
		
			// The ContextInstance constructor starts the stopwatch, so idle time counts from the
			// moment the instance is built, not from the moment it is added.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var contextInstance = new ContextInstance {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "DBContext = dbContext" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "};" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AddContextInstance( contextKey, contextInstance );" );
			// Stale entries are swept only on this path, where a key is seen for the first time.
			// Calls that only refresh an existing key never trigger a purge.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "PurgeStaleContextInstances();" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "else {" );
			internalCodeContext.IncreaseTab();

			// Reuse of an existing key only restarts its idle stopwatch. The EntityDbContext
			// itself stays the same object.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "UpdateContextInstance( contextKey );" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			// The purge works in two phases: it collects candidate keys under one lock, then
			// removes them one by one under separate locks.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private static void PurgeStaleContextInstances() {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Ensure only 1 thread enters this block of code at one time" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			output.WriteLine();

			// ToList copies the keys before anything is removed, because removing from a
			// Dictionary while enumerating it throws InvalidOperationException.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var staleContextInstanceKeys = ( from contextInstance in ContextInstances" );
			// IdleSeconds is truncated to whole seconds. An entry idle for 600,999 ms reads 600
			// and is kept, while one idle for 601,000 ms reads 601 and is stale.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "where contextInstance.Value.IdleSeconds > 600" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "select contextInstance.Key ).ToList();" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Release the lock" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			output.WriteLine();

			// Removal happens after the lock is released, and the lock is taken again for each key.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "foreach ( var staleContextInstanceKey in staleContextInstanceKeys ) {" );
			internalCodeContext.IncreaseTab();

			// Another thread may already have removed, reset or reused this key since the list was
			// taken. The key is checked again under the lock, so that case becomes a no-op.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			output.WriteLine();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ContextInstance staleContextInstance;" );
			// The idle test is repeated because UpdateContextInstance may have restarted this
			// entry's timer after the list was taken. A refreshed entry now reads below 600 and is
			// kept.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "if ( ContextInstances.TryGetValue( staleContextInstanceKey, out staleContextInstance ) && staleContextInstance.IdleSeconds > 600 ) {" );
			internalCodeContext.IncreaseTab();
			// The context is disposed before its entry is removed, and both happen under the same
			// lock, so no other generated method can fetch it in between.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "staleContextInstance.DBContext.Dispose();" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ContextInstances.Remove( staleContextInstanceKey );" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Release the lock" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();


			// Stores a newly built instance under its key. It is called only from
			// SetContextInstance, after that method's unlocked check found no entry.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private static void AddContextInstance( string contextKey, ContextInstance newContextInstance ) {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Ensure only 1 thread enters this block of code at one time" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "try {" );
			internalCodeContext.IncreaseTab();
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// If necessary, create a new instance of EntityDbContext" );
			// This is the second check, made under the lock. Two threads with the same key could
			// both pass the earlier check in SetContextInstance, and a second Add would throw
			// ArgumentException. When the key already exists, the new instance is not stored.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "if ( !ContextInstances.ContainsKey( contextKey ) ) {" );
			internalCodeContext.IncreaseTab();

			// PreloadViews runs under the lock and only for an instance that is actually stored.
			// If it throws, Add is skipped and the finally block still releases the lock.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "newContextInstance.DBContext.PreloadViews();" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ContextInstances.Add( contextKey, newContextInstance );" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "finally {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Release the lock" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();


			// Restarts the idle timer of an existing entry. It falls back to SetContextInstance
			// when the entry has disappeared in the meantime.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private static void UpdateContextInstance( string contextKey ) {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Ensure only 1 thread enters this block of code at one time" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			output.WriteLine();

			// If the key was purged or reset before the lock was taken, the instance is created
			// again after the lock is released.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ContextInstance contextInstance;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "var hasContextInstance = ContextInstances.TryGetValue( contextKey, out contextInstance );" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "if ( hasContextInstance ) {" );
			internalCodeContext.IncreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "contextInstance.ResetIdleTimer();" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Release the lock" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			output.WriteLine();

			// The fallback runs after ReleaseLock, so SetContextInstance acquires the lock on its
			// own.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "if ( !hasContextInstance ) {" );
			internalCodeContext.IncreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "SetContextInstance( contextKey );" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			// Disposes and removes one entry at once, whatever its idle time. A missing key is
			// skipped under the lock.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private static void ImmediatelyRemoveContextInstance( string contextKey ) {" );
			internalCodeContext.IncreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Ensure only 1 thread enters this block of code at one time" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "AcquireLock();" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "if ( ContextInstances.ContainsKey( contextKey ) ) {" );
			internalCodeContext.IncreaseTab();

			// The context is disposed before the entry is removed, so no reference to it remains
			// in the dictionary afterwards.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ContextInstances[contextKey].DBContext.Dispose();" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ContextInstances.Remove( contextKey );" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "// Release the lock" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "ReleaseLock();" );
			internalCodeContext.DecreaseTab();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			// The region directive is part of the generated text and groups the nested helper type
			// in the output file.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "#region Nested type: ContextInstance" );
			output.WriteLine();
			// Pairs an EntityDbContext with a stopwatch that measures how long it has gone unused.
			// It is private to the generated manager, so only the methods above create or read it.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private class ContextInstance {" );
			internalCodeContext.IncreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "private readonly Stopwatch _stopWatch;" );
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "public EntityDbContext DBContext { get; set; }" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "public int IdleSeconds {" );
			internalCodeContext.IncreaseTab();
			// The long millisecond count is divided before it is converted. For example, 2,500 ms
			// gives 2,500 / 1000 = 2 seconds, with the remainder dropped.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "get { return Convert.ToInt32( _stopWatch.ElapsedMilliseconds / 1000 ); }" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "public ContextInstance() {" );
			internalCodeContext.IncreaseTab();
			// StartNew creates the stopwatch and starts it in the same call, so IdleSeconds is
			// valid as soon as construction ends.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "_stopWatch = Stopwatch.StartNew();" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "public void ResetIdleTimer() {" );
			internalCodeContext.IncreaseTab();
			// Restart sets the elapsed time to zero and keeps the stopwatch running, so
			// IdleSeconds counts again from this call.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "_stopWatch.Restart();" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			output.WriteLine();

			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "#endregion" );
			internalCodeContext.DecreaseTab();

			// Closes the generated class. The DecreaseTab before it undoes the IncreaseTab that
			// followed the class declaration, so the brace lines up with that declaration.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );
			internalCodeContext.DecreaseTab();

			// Closes the generated namespace at the indentation the copied context had at the
			// start.
			output.WriteLine( "".PadLeft( internalCodeContext.CurrentIndentationAmount ) + "}" );

			// Returns everything written so far as one string. OutputClass passes it on unchanged.
			return output.ToString();
		}

		#endregion Private Methods
	}
}
