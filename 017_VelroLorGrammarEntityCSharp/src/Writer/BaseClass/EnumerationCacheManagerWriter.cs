/*
 * Generates the source text of an EnumerationCacheManager class for a project and writes it into
 * that project's Model folder. OutputClass builds the target path from the context's output path
 * and project name, asks GenerateSource for the text, and hands both to the shared file writer.
 * GenerateSource emits the class one line at a time into a StringWriter. Each line gets a space
 * prefix from a copied context whose indentation rises after every opening brace and falls before
 * the matching close. The emitted class keeps enumeration entities in a static three-level
 * concurrent dictionary keyed by an execution-context key, then enumeration type, then enumeration
 * name, so each web session or thread reads and writes its own slice of one shared store.
 */
namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{

    /// <summary>
    /// The enumeration cache manager writer.
    /// </summary>
    public class EnumerationCacheManagerWriter
    {

        /// <summary>
        /// Writes the EnumerationCacheManager source file to disk.
        /// </summary>
        /// <param name="sourceCodeContext">
        /// The source Context.
        /// </param>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {

            // The path is assembled by plain concatenation with backslash separators. For an
            // OutputPath of "out" and a ProjectName of "Shop", the result is
            // "out\Library\Shop\Model\EnumerationCacheManager.cs", which matches the "Shop.Model"
            // namespace the generated code declares.
            var fullFileName = sourceCodeContext.OutputPath + @"\" + @"Library\" + sourceCodeContext.Project.ProjectName + @"\Model\EnumerationCacheManager.cs";

            // Generate the source
            var source = GenerateSource( sourceCodeContext );

            // Write the file
            Common.Utility.FileWriter.Write( fullFileName, source );
        }

        /// <summary>
        /// The generate source.
        /// </summary>
        /// <param name="sourceCodeContext">
        /// The source code Context.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {

            // Create the writer
            var file = new System.IO.StringWriter();

            // Work off a saved copy since we will be adjusting indentation amounts
            var baseSourceCodeContext = sourceCodeContext.CreateCopy();

            // Output the Opening
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            // Every emitted line is prefixed by string.Empty.PadLeft(n), which yields n spaces for
            // the copy's current indentation. No IncreaseTab has run yet, so the using lines start
            // at whatever level the caller's context already had.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Concurrent;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Globalization;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Linq;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Text;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Threading;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using System.Threading.Tasks;" );

            // Blank WriteLine calls only separate groups in the generated file and leave the
            // indentation untouched.
            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            file.WriteLine();
            // This WriteLine overload treats its text as a composite format string, so {0} becomes
            // the project name; "Shop" yields "using Shop.Model;".
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "using {0}.Model;", baseSourceCodeContext.Project.ProjectName );
            file.WriteLine();
            // Because this call passes a format argument, the brace has to be written doubled as
            // {{ to come out as a single "{". Lines written without arguments, such as the class
            // header, emit their braces literally.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.Model {{", baseSourceCodeContext.Project.ProjectName );
            // Each IncreaseTab in this method is paired with a DecreaseTab before the closing
            // brace of the same block. Adding a block without its pair would misindent every later
            // line, including the final closing braces.
            baseSourceCodeContext.IncreaseTab();

            // Output the class header
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration cashe manager." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The generated class is not static even though all its storage is. Add and TryGet are
            // instance methods reached through Instance, while FlushCasheInstances is static.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "public class EnumerationCacheManager {" );
            baseSourceCodeContext.IncreaseTab();

            // Output enumeration collection object
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The thread safe cashe entities." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The outer key is the value from GetContextKey, the middle key is the enumeration
            // type, and the inner key is the enumeration name. Because the field is static and
            // readonly, one dictionary is shared by every thread and every instance, and
            // separation between threads or sessions comes only from the outer key. The
            // declaration spans two output lines.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "private static readonly ConcurrentDictionary<string, ConcurrentDictionary< string, ConcurrentDictionary<string, EnumerationEntity>>> ThreadSafeCacheEnumerations = " );
            // The IncreaseTab and DecreaseTab pair around the initializer indents the continuation
            // line one extra step and then restores the member level.
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "new ConcurrentDictionary<string, ConcurrentDictionary<string, ConcurrentDictionary<string, EnumerationEntity>>>();" );
            baseSourceCodeContext.DecreaseTab();

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// Gets the instance." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The private setter means Instance is assigned only by the static constructor emitted
            // next. The runtime runs that constructor once, before the class is first used, so
            // callers never see a null Instance.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "public static EnumerationCacheManager Instance { get;  private set; }" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// Initializes static members of the <see cref=\"EnumerationCacheManager\"/> class." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "static EnumerationCacheManager() {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "Instance = new EnumerationCacheManager();" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "///" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// Guarantee each thread is assigned and carries a unique context key value" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "///" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // ThreadStatic gives every thread its own copy of _contextKey, starting at null. The
            // field is emitted without an initializer, because an initializer on a thread-static
            // field would run only on the thread that triggers the static constructor.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "[ThreadStatic]" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "private static string _contextKey;" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// Flush the collection of cloned entities" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // Flushing clears all type dictionaries under the current context key but leaves that
            // key's entry in the outer dictionary. If the current context has never stored
            // anything, TryGetValue returns false and nothing happens.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "public static void FlushCasheInstances() {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "ConcurrentDictionary<string, ConcurrentDictionary<string, EnumerationEntity>> threadSafeCloneList;" );
            // GetContextKey is evaluated here as well, so in a web request with a session only
            // that session's entries are cleared, not the thread's.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "if ( ThreadSafeCacheEnumerations.TryGetValue( GetContextKey(), out threadSafeCloneList ) ) {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "threadSafeCloneList.Clear();" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The add." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"enumerationType\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration type." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"enumerationName\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration name." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"enumerationEntity\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration entity." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <typeparam name=\"T\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration entity type." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </typeparam>" );
            // Add resolves the current context's dictionary through GetThreadInstance, then gets
            // or creates the dictionary for the enumeration type. The constraint on T lets any
            // EnumerationEntity subtype be stored in dictionaries typed to the base class.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "public void Add<T>( string enumerationType, string enumerationName, T enumerationEntity ) where T : EnumerationEntity {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "var threadSafeCacheEnumerationList = GetThreadInstance().GetOrAdd( enumerationType, new ConcurrentDictionary<string, EnumerationEntity>() );" );
            // Indexer assignment inserts or replaces. Adding type "Color" with name "Red" twice
            // keeps the second entity and raises no error.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "threadSafeCacheEnumerationList[enumerationName] = enumerationEntity;" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The try get." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"enumerationType\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration type." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"enumerationName\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration name." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <param name=\"enumerationEntity\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration entity." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </param>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <typeparam name=\"T\">" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The enumeration entity type." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </typeparam>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"bool\"/>." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
            // TryGet mirrors Add's lookup path, so an entity is found only when it was added under
            // the same context key, type and name.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "public bool TryGet<T>( string enumerationType, string enumerationName, out T enumerationEntity ) where T : EnumerationEntity {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "var returnValue = false;" );
            // The out parameter is set to null up front so it is definitely assigned on the miss
            // path, where the method returns false.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "enumerationEntity = null;" );
            // The lookup uses GetOrAdd rather than TryGetValue, so a miss on an unknown type still
            // leaves an empty type dictionary registered under the current context.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "var threadSafeCacheEnumerationList = GetThreadInstance().GetOrAdd( enumerationType, new ConcurrentDictionary<string, EnumerationEntity>() );" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "EnumerationEntity outValue;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "if ( threadSafeCacheEnumerationList.TryGetValue( enumerationName, out outValue ) ) {" );
            baseSourceCodeContext.IncreaseTab();
            // The cast is checked at run time. An entity stored as one EnumerationEntity subtype
            // and read with an unrelated T throws InvalidCastException rather than returning
            // false.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "enumerationEntity = (T) outValue;" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "returnValue = true;" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            // returnValue stays false unless the inner TryGetValue succeeded, so a true result
            // always comes with a non-null cast entity unless a null was stored.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "return returnValue;" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The get thread instance." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// The <see cref=\"ConcurrentDictionary\"/>." );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </returns>" );
            // GetThreadInstance is the single place where the outer dictionary gains entries. Add,
            // TryGet and, through its own key lookup, FlushCasheInstances all depend on it
            // agreeing with GetContextKey.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "private static ConcurrentDictionary<string, ConcurrentDictionary<string, EnumerationEntity>> GetThreadInstance() {" );
            baseSourceCodeContext.IncreaseTab();
            // GetOrAdd returns whichever dictionary ends up stored under the key. If two calls
            // race on a new key, both receive the same instance and the other new dictionary is
            // dropped.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "return ThreadSafeCacheEnumerations.GetOrAdd( GetContextKey(), new ConcurrentDictionary<string, ConcurrentDictionary<string, EnumerationEntity>>() );" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// Returns a ContextKey appropriate for the current context of execution" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>A value which can be used to uniquely identify an execution context</returns>" );
            // The key takes one of three forms. In a web context with a session, it is the session
            // id, which is never stored. In a web context without a session, it is the thread id,
            // recomputed and stored on each call. Outside a web context, it is the thread id,
            // computed on the thread's first call and reused afterwards.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "private static string GetContextKey() {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "var isInWebContext = IsInWebContext();" );
            // In a web context this condition is true on every call, so a key cached earlier on
            // the same thread is never reused for a request.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( _contextKey ) || isInWebContext ) {" );
            baseSourceCodeContext.IncreaseTab();
            // The && short-circuit means Session is read only after HttpContext was found non-null
            // in IsInWebContext.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "if ( isInWebContext && ContextHelper.HttpContext.Session != null ) {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "// Use the http SessionID if we are operating in a stateful web context" );
            // The session id is returned without being written into the thread's field, so a
            // later non-web call on the same thread does not pick it up.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "return ContextHelper.HttpContext.Session.Id;" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            baseSourceCodeContext.IncreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "// Use the ManagedThreadId as the context key" );
            // InvariantCulture keeps the digits independent of the thread's culture, so managed
            // thread 12 always yields "12".
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "_contextKey = Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            // The stored field is returned on both the non-web path and the web-without-session
            // path. Only the session branch returns early.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "return _contextKey;" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            file.WriteLine();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// Determine whether the code is running within the context of an HttpRequest" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>" );
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "private static bool IsInWebContext() {" );
            baseSourceCodeContext.IncreaseTab();
            // Being in a web context is decided solely by ContextHelper.HttpContext being
            // non-null. No request or session state is checked here.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "return ContextHelper.HttpContext != null;" );
            baseSourceCodeContext.DecreaseTab();
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Close the class
            baseSourceCodeContext.DecreaseTab();
            // This DecreaseTab returns to the namespace level, so the class's closing brace lines
            // up with its header.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Closing container
            baseSourceCodeContext.DecreaseTab();
            // After this final DecreaseTab the copy is back at its starting indentation, so the
            // namespace brace lines up with the using lines at the top of the generated file.
            file.WriteLine( string.Empty.PadLeft( baseSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Return the source code
            return file.ToString();
        }
    }
}
