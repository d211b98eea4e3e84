/*
 * Generates the C# source of a static file repository class and saves it under the configured
 * output path. OutputClass builds the target path, asks GenerateSource for the text, and hands
 * both to FileWriter. GenerateSource emits the class line by line into a StringWriter, taking its
 * indentation from a copied context whose tab level is raised after each opening brace and lowered
 * before the matching close. The emitted class keeps per-context queues keyed by an HTTP session
 * id or a thread id. Its StoreFiles method versions each queued file, writes it under the
 * RootFilePath setting plus the project name, and records the path so a failed store can delete
 * what it wrote.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
	using VelroLor.Grammar.Common.CodeContext;
	using VelroLor.Grammar.Common.Utility;
	using System.IO;

	/// <summary>
	/// Holds no state; both methods are static and only produce or save text.
	/// </summary>
	public class ALDENORFileRepositoryWriter {
		/// <summary>
		/// Writes the generated ALDENORFileRepository class into the
		/// Library\VelroLor.Core\Repository folder under the configured output path, replacing
		/// whatever FileWriter finds there.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// The escaped backslashes become single separators. An OutputPath of C:\out gives
			// C:\out\Library\VelroLor.Core\Repository\ALDENORFileRepository.cs.
			var filePath = string.Format( "{0}\\Library\\VelroLor.Core\\Repository\\ALDENORFileRepository.cs", sourceCodeContext.OutputPath );
			var csharpCode = GenerateSource( sourceCodeContext );

			FileWriter.Write( filePath, csharpCode );
		}

		/// <summary>
		/// Builds the whole file in memory and returns it as one string. Each emitted line is
		/// prefixed by "".PadLeft(n), which is n spaces for the context's current indentation
		/// amount. Every IncreaseTab that follows an opening brace is matched by a DecreaseTab
		/// before its closing brace, so the calls must stay balanced when members are added, or
		/// every later line is shifted.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var writer = new StringWriter();

			// Create a copy of the source code context so the tab indentation length can be modified
			// for the output
			var context = sourceCodeContext.CreateCopy();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Concurrent;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Globalization;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.IO;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Text;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Threading;" );
			writer.WriteLine();
			// The generated file compiles only where these project namespaces exist. The blank
			// line above separates them from the System usings.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Configuration;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Model;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
			writer.WriteLine();

			// The namespace and class openings each raise the tab level once; both are lowered
			// again by the two DecreaseTab calls at the very end.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace VelroLor.Core.Repository {" );
			context.IncreaseTab();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class ALDENORFileRepository {" );
			context.IncreaseTab();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Thread safe collection used to hold file paths to roll back if an exception is thrown during store" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Maps a context key to the relative paths Store has written for it. RollbackFiles
			// reads this map to delete them, and FlushFilesToRollback empties the list for the
			// current key.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static readonly ConcurrentDictionary<string, List<string>> FilesToRollback = new ConcurrentDictionary<string, List<string>>();" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Thread safe collection used to hold files to store" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Maps a context key to the files AddFile has queued. StoreFiles processes this queue
			// and then empties it. Unlike the rollback map, it is internal and not readonly.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal static ConcurrentDictionary<string, List<ALDENORFile>> FilesToWrite = new ConcurrentDictionary<string, List<ALDENORFile>>();" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Guarantee each thread is assigned and carries a unique context key value" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// With ThreadStatic, every thread sees its own _contextKey, which starts out null. For
			// that reason GetContextKey fills it lazily the first time a thread asks for it.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[ThreadStatic]" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static string _contextKey;" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Store all files that are in FilesToWrite" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Only the current context's queue is stored. The finally block clears that queue even
			// when Store throws, so the files in it are dropped and the exception still propagates
			// to the caller.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static void StoreFiles() {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			// GetOrAdd guarantees a list exists. An empty queue makes the loop a no-op, and the
			// flush then clears nothing.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeList = FilesToWrite.GetOrAdd( contextKey, new List<ALDENORFile>() );" );
			// The lock is taken on the list object itself. AddFile, FlushFilesToWrite and
			// DoesFileExist lock that same instance, so callers sharing a key are serialized, for
			// example two requests in one HTTP session. FlushFilesToWrite relocks it from this
			// thread inside the finally block, which C# lock permits because Monitor is reentrant.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "lock ( threadSafeList ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
			context.IncreaseTab();

			// Store may rename a file by changing its RelativeFilePath, but it does not add or
			// remove entries, so iterating the list here is not disturbed.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var aldeNorFile in threadSafeList ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Store( aldeNorFile );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "finally {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "FlushFilesToWrite();" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Retrieve the contents of a file" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"relativeFilePath\">The path to the File</param>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns></returns>" );
			// Resolves the path against the same root directory that Write uses. A missing file
			// yields an empty string rather than an exception, while a missing RootFilePath
			// setting still throws from GetFileDirectory. Write stores a file's Base64Content as
			// the file text, so reading such a file returns that text without decoding it.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static string Read( string relativeFilePath ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var filePath = Path.Combine( GetFileDirectory(), relativeFilePath );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( File.Exists( filePath ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return File.ReadAllText( filePath, Encoding.UTF8 );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return String.Empty;" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Add a file in order for an ALDENORFile instance to be stored" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"file\">The ALDENORFile instance that will be added</param>" );
			// Only queues the file; nothing reaches disk until StoreFiles runs under the same
			// context key. Duplicates are not filtered, and DoesFileExist is the check available
			// for that.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static void AddFile( ALDENORFile file ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeList = FilesToWrite.GetOrAdd( contextKey, new List<ALDENORFile>() );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "lock ( threadSafeList ) { threadSafeList.Add( file ); }" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Flush FilesToWrite dictionary" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Uses TryGetValue, so a context that never queued anything does not get an entry. The
			// list is emptied but its key stays in the dictionary.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static void FlushFilesToWrite() {" );
			context.IncreaseTab();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "List<ALDENORFile> threadSafeList;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( FilesToWrite.TryGetValue( GetContextKey(), out threadSafeList ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "lock ( threadSafeList ) { threadSafeList.Clear(); }" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Flush FilesToRollback dictionary" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			// Like FlushFilesToWrite, it leaves the key in place and only empties the list, here
			// without taking a lock on it.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static void FlushFilesToRollback() {" );
			context.IncreaseTab();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "List<string> threadSafeList;" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( FilesToRollback.TryGetValue( GetContextKey(), out threadSafeList ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeList.Clear();" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Checks if the given file exist in FilesToWrite" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"file\"></param>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns></returns>" );
			// GetOrAdd means that just asking adds an empty queue for a context that had none.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static bool DoesFileExist( ALDENORFile file ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeList = FilesToWrite.GetOrAdd( contextKey, new List<ALDENORFile>() );" );
			// Contains uses ALDENORFile equality, which by default is reference equality unless
			// that type overrides it.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "lock ( threadSafeList ) { return threadSafeList.Contains( file ); }" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Deletes every path Store recorded for this context, then clears the record. The list
			// holds the already-versioned names, since Store records them after
			// IncreaseVersionNumber. If Delete throws, the loop stops and FlushFilesToRollback is
			// not reached, so the remaining paths stay recorded.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal static void RollbackFiles() {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeList = FilesToRollback.GetOrAdd( contextKey, new List<string>() );" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var filePath in threadSafeList ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Delete( filePath );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "FlushFilesToRollback();" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Takes a path relative to the repository root. A file that is already gone is
			// silently skipped. Any failure, including a missing RootFilePath setting, is rethrown
			// as ApplicationException with the relative path in its message and the original as
			// the inner exception.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "internal static void Delete( string relativeFilePath ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var filePath = Path.Combine( GetFileDirectory(), relativeFilePath );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( File.Exists( filePath ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "File.Delete( filePath );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception e ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var message = String.Format( \"Error deleting file: {0}\", relativeFilePath );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( message, e );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// A .txt path whose HasChanges is false is skipped entirely: it is not versioned,
			// recorded or written. Every other file gets a new versioned name, is recorded for
			// rollback, and is then written.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static void Store( ALDENORFile file ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( file.HasChanges || !file.RelativeFilePath.EndsWith( \".txt\" ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IncreaseVersionNumber( file );" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeList = FilesToRollback.GetOrAdd( contextKey, new List<string>() );" );
			// The path is recorded before Write, so a file whose write fails is also deleted by
			// the rollback. StoreFiles never clears this list; only RollbackFiles and
			// FlushFilesToRollback do. A later rollback under the same key therefore also deletes
			// files recorded by earlier successful StoreFiles calls.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeList.Add( file.RelativeFilePath );" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "try {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Write( file );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "catch ( Exception e ) {" );
			context.IncreaseTab();
			// The prefix matches the message GetFileDirectory throws when RootFilePath is missing.
			// Rolling back in that case would call Delete, which calls GetFileDirectory again and
			// would replace the original error with a deletion error. Changing either message text
			// breaks this match.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !e.Message.StartsWith( \"Application setting, \\\"RootFilePath\\\", is missing\" ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "RollbackFiles();" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// Wraps every failure, rolled back or not, with the versioned relative path. Because
			// it escapes the foreach in StoreFiles, the remaining queued files are not stored.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var message = String.Format( \"Error storing file: {0}\", file.RelativeFilePath );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( message, e );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Creates the root directory on demand, then writes only when no file already exists
			// at the path, so an existing file is left as it is. The content written is the
			// Base64Content string, encoded as UTF-8 text.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static void Write( ALDENORFile file ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var fileDirectory = GetFileDirectory();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !Directory.Exists( fileDirectory ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "Directory.CreateDirectory( fileDirectory );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var filePath = Path.Combine( fileDirectory, file.RelativeFilePath );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !File.Exists( filePath ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "File.WriteAllText( filePath, file.Base64Content, Encoding.UTF8 );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Renames the file in place, and every later step uses the new RelativeFilePath.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static void IncreaseVersionNumber( ALDENORFile file ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( file.RelativeFilePath.EndsWith( \".txt\" ) ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var indexOfUnderscore = file.RelativeFilePath.LastIndexOf( \"_\" );" );
			// Takes everything from the last underscore to the end. With "report_3.txt" and
			// NextVersionNumber 4, "_3.txt" becomes "_4.txt", giving "report_4.txt". A .txt path
			// with no underscore makes LastIndexOf return -1, and Substring then throws
			// ArgumentOutOfRangeException.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var currentVersion = file.RelativeFilePath.Substring( indexOfUnderscore );" );
			// Produces a suffix such as "_4.txt" from NextVersionNumber. Replace then substitutes
			// it for every occurrence of the old suffix text in the path.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var newVersion = String.Format( \"_{0}.txt\", file.NextVersionNumber );" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "file.RelativeFilePath = file.RelativeFilePath.Replace( currentVersion, newVersion );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
			context.IncreaseTab();
			// Paths not ending in .txt get the version and a .txt extension appended: "logo.png"
			// with NextVersionNumber 1 becomes "logo.png_1.txt". On the next store it takes the
			// .txt branch above.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "file.RelativeFilePath = String.Format( \"{0}_{1}.txt\", file.RelativeFilePath, file.NextVersionNumber );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Returns a ContextKey appropriate for the current context of execution" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>A value which can be used to uniquely identify an execution context</returns>" );
			// Inside a web context that has a session, the session id is returned on every call
			// and is never cached. Otherwise the managed thread id is used and cached in the
			// ThreadStatic field, except that in a web context without a session it is recomputed
			// on each call. Thread 7 gives the key "7". Session ids and thread ids share the same
			// dictionaries.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static string GetContextKey() {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var isInWebContext = IsInWebContext();" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( String.IsNullOrEmpty( _contextKey ) || isInWebContext ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( isInWebContext && ContextHelper.HttpContext.Session != null ) {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Use the http SessionID if we are operating in a stateful web context" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ContextHelper.HttpContext.Session.Id;" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Use the ManagedThreadId as the context key" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "_contextKey = Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return _contextKey;" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Determine whether the code is running within the context of an HttpRequest" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>" );
			// Depends only on ContextHelper.HttpContext being non-null; whether a session exists
			// is checked separately in GetContextKey.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static bool IsInWebContext() {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ContextHelper.HttpContext != null;" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Picks the configuration source by target framework at compile time of the generated
			// project. The emitted directive lines are indented like the code around them, which
			// C# accepts, and the IncreaseTab inside each branch indents only the assignment.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static string GetFileDirectory() {" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#if NET472" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var rootFilePath = SystemConfiguration.Instance.GetSettingString( \"RootFilePath\" );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0" );
			context.IncreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var rootFilePath = AppSettings.Instance.GetSettingString( \"RootFilePath\" );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endif" );
			writer.WriteLine();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( rootFilePath ) ) {" );
			context.IncreaseTab();
			// Store matches the start of this exact text, so the wording up to "is missing" must
			// stay in sync with the StartsWith check there.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "throw new ApplicationException( \"Application setting, \\\"RootFilePath\\\", is missing.  Please add \\\"RootFilePath\\\" to the appSettings section of the config file in order to use the file repository.\" );" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			// This WriteLine call formats its own line: {{0}} becomes {0} and {0} becomes the
			// project name. It emits, for example, return string.Format( "{0}\\Shop", rootFilePath
			// );. With RootFilePath D:\Files, the generated method then returns D:\Files\Shop.
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return string.Format( \"{{0}}\\\\{0}\", rootFilePath );", context.Project.ProjectName );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

			// The last two DecreaseTab calls close the class and namespace opened near the top,
			// returning the copied context to its starting indentation.
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			context.DecreaseTab();
			writer.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
			writer.WriteLine();

			// Returns the text only; writing it to disk is left to OutputClass.
			return writer.ToString();
		}
	}
}
