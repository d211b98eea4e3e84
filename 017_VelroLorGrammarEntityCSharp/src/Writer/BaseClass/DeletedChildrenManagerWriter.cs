/*
 * Generates the source of a DeletedChildrenManager class that queues entities and deletes them
 * later as one batch. In the emitted code, AddDeletedChild stores each entity whose primary key is
 * not zero, cloning it unless it is already a clone, in a ConcurrentBag. The bags live in a static
 * dictionary keyed by an execution-context key. DeleteChildren calls Delete on every entity in the
 * current key's bag and then has FlushDeletedChildren drop that bag, so children must be added
 * before DeleteChildren runs under the same key. GetContextKey takes the HTTP session Id when one
 * exists, otherwise the managed thread id.
 */
using System;
using System.IO;

using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {

	public class DeletedChildrenManagerWriter {

		public static void OutputClass( SourceCodeContext sourceCodeContext ) {

		    // For OutputPath C:\Gen and ProjectName Shop, this yields
		    // C:\Gen\Library\Shop\Utility\DeletedChildrenManager.cs.
		    string outputFile = string.Format(@"{0}\Library\{1}\Utility\DeletedChildrenManager.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

		    string codeText = DeletedChildrenManagerWriter.GenerateSource( sourceCodeContext );

			FileWriter.Write( outputFile, codeText );
		}

		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {

			// Every IncreaseTab and DecreaseTab below goes through this context, and each increase
			// is matched by a decrease, so the final namespace brace returns to the starting
			// indent.
			SourceCodeContext localCodeContext = sourceCodeContext.CreateCopy();

			var outputStream = new StringWriter();

			//----------------------------------------------------------------
			// using statements
			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System;" );
			// The emitted code needs Concurrent for the dictionary and bag, Globalization for
			// InvariantCulture and Threading for Thread in GetContextKey.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.Collections.Concurrent;" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.Globalization;" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using System.Threading;" );
			outputStream.WriteLine();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
			outputStream.WriteLine();
			// A format argument fills in the project name, so for project Shop this reads "using
			// Shop.Model;", the namespace that DelayedPropertyAssignmentWriter emits.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", localCodeContext.Project.ProjectName );
			outputStream.WriteLine();

			//----------------------------------------------------------------
			// namespace and class begin
			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "namespace {0}.Utility {{", localCodeContext.Project.ProjectName );
			// The emitted namespace is <project>.Utility, e.g. Shop.Utility, matching the Utility
			// folder in the output path.
			localCodeContext.IncreaseTab();

			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public class DeletedChildrenManager {" );
			localCodeContext.IncreaseTab();

			//================================================================
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Thread safe collection used to hold all deleted children" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Emitted field: one bag per context key. The concurrent types let different threads,
			// or requests sharing one session Id, add and remove entries without explicit locks.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "private static readonly ConcurrentDictionary<string, ConcurrentBag<BaseEntity>> ThreadSafeDeletedChildren = new ConcurrentDictionary<string, ConcurrentBag<BaseEntity>>();" );
			outputStream.WriteLine();

			//----------------------------------------------------------------

			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Adds a baseEntity instance, that has been stored in the database, to the thread safe collection of deleted children." );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <param name=\"baseEntity\"></param>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public static void AddDeletedChild<T>( T baseEntity ) where T : BaseEntity {" );
			localCodeContext.IncreaseTab();

			// Emitted guard: an entity whose GetPrimaryKeyIdValue returns 0 is skipped, so it
			// never enters the bag and DeleteChildren never calls Delete on it.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "if( baseEntity.GetPrimaryKeyIdValue() != 0 ) {" );
			localCodeContext.IncreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "var context = GetContextKey();" );
			// GetOrAdd returns the existing bag for the key or inserts the supplied empty one, so
			// the first child recorded for a context creates its bag.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "var threadSafeDeletedChildrenList = ThreadSafeDeletedChildren.GetOrAdd( context, new ConcurrentBag<BaseEntity>() );" );
			outputStream.WriteLine();
			// An entity already flagged IsAClone is stored as it is. Any other is first copied
			// through CloneInstance<T>, so the bag holds the clone rather than the instance that
			// was passed in.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "if( baseEntity.IsAClone ) {" );
			localCodeContext.IncreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "threadSafeDeletedChildrenList.Add( baseEntity );");
			localCodeContext.DecreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "else {" );
			localCodeContext.IncreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "var clone = baseEntity.CloneInstance<T>();" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "threadSafeDeletedChildrenList.Add( clone );" );
			localCodeContext.DecreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "}" );
			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			outputStream.WriteLine();

			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Deletes all baseEntity instances from the database" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <returns></returns>" );
			// Emitted method: runs Delete(eventRegistration) on each queued entity of the current
			// context, then flushes that context's bag. If nothing was added, GetOrAdd creates an
			// empty bag, the loop does nothing and the flush removes the bag again.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public static void DeleteChildren( EventRegistration eventRegistration ) {" );
			localCodeContext.IncreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "var context = GetContextKey();" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "var threadSafeDeletedChildList = ThreadSafeDeletedChildren.GetOrAdd( context, new ConcurrentBag<BaseEntity>() );" );
			outputStream.WriteLine();
			// If a Delete call throws, the loop stops and FlushDeletedChildren is not reached. The
			// whole bag, including entities already deleted, then stays queued under the same key.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "foreach( var baseEntity in threadSafeDeletedChildList ) {" );
			localCodeContext.IncreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "baseEntity.Delete( eventRegistration );" );
			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			outputStream.WriteLine();
			// Flushing after the loop keeps a second DeleteChildren call in the same context from
			// deleting the same entities again.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "FlushDeletedChildren();" );
			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			outputStream.WriteLine();

			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// Flushes the thread safe collection" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "///" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
			// Emitted method: TryRemove discards the whole bag for the current key. The removed
			// bag in the out variable is not used, and when the key is absent TryRemove just
			// returns false.
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "public static void FlushDeletedChildren() {" );
			localCodeContext.IncreaseTab();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "ConcurrentBag<BaseEntity> threadSafeDeletedChildrenList;" );
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "ThreadSafeDeletedChildren.TryRemove( GetContextKey(), out threadSafeDeletedChildrenList );" );
			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			outputStream.WriteLine();

			//----------------------------------------------------------------
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "#region Context support" );
            outputStream.WriteLine();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// Guarantee each thread is assigned and carries a unique context key value");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// </summary>");
            // [ThreadStatic] gives each thread its own copy of _contextKey, starting as null, so a
            // key stored on one thread is never read by another.
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "[ThreadStatic]");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "private static string _contextKey;");
            outputStream.WriteLine();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// Returns a ContextKey appropriate for the current context of execution");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// <returns>A value which can be used to uniquely identify an execution context</returns>");
			// Emitted key selection: in a web context with a session, the session Id is returned
			// on every call and never stored. Otherwise the managed thread id is formatted with
			// InvariantCulture, stored in _contextKey and returned. Outside a web context, later
			// calls reuse the stored value; for example, thread 12 with no HttpContext always gets
			// key "12".
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "private static string GetContextKey() {" );
			localCodeContext.IncreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "var isInWebContext = IsInWebContext();");
            // In a web context this block is always entered. A request whose Session is null
            // therefore resets _contextKey from the current thread id on every call instead of
            // reusing a stored value.
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "if( string.IsNullOrEmpty( _contextKey ) || isInWebContext ) {");
			localCodeContext.IncreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "if( isInWebContext && ContextHelper.HttpContext.Session != null ) {");
			localCodeContext.IncreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "// Use the http SessionID if we are operating in a stateful web context");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "return ContextHelper.HttpContext.Session.Id;");
			localCodeContext.DecreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "else {");
			localCodeContext.IncreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "// Use the ManagedThreadId as the context key");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "_contextKey = Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );");
			localCodeContext.DecreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
			localCodeContext.DecreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "return _contextKey;");
			localCodeContext.DecreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
            outputStream.WriteLine();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// <summary>");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// Determine whether the code is running within the context of an HttpRequest");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "///");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// </summary>");
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>");
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "private static bool IsInWebContext() {" );
			localCodeContext.IncreaseTab();
            // Emitted test: any non-null ContextHelper.HttpContext counts as a web context,
            // whether or not it has a session. The session check happens in GetContextKey.
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "return ContextHelper.HttpContext != null;");
			localCodeContext.DecreaseTab();
            outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");
            outputStream.WriteLine();
			outputStream.WriteLine( "".PadLeft( localCodeContext.CurrentIndentationAmount ) + "#endregion" );

			//------------------------------------------------------------------------------
			// Close namespace/class
			//------------------------------------------------------------------------------
			localCodeContext.DecreaseTab();
			// These two braces close the class and then the namespace. Each is written after its
			// DecreaseTab, so it lines up with its opening line.
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");

			localCodeContext.DecreaseTab();
			outputStream.WriteLine("".PadLeft(localCodeContext.CurrentIndentationAmount) + "}");

			return outputStream.ToString();
		}
	}
}
