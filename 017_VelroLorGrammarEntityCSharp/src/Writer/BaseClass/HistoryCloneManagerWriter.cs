/*
 * Generates the C# source text of a HistoryCloneManager class for one project and writes it to
 * that project's Model folder under the output path. OutputClass builds the target file name and
 * passes the text from GenerateSource to FileWriter.Write. GenerateSource emits every line through
 * one StringWriter. It prefixes each line with spaces taken from the context's current indentation
 * amount, and raises or lowers that amount with IncreaseTab and DecreaseTab around each block. The
 * emitted class keeps static dictionaries of clones and currency definitions, one per context key.
 * That key is a web session id or a managed thread id, and the cloning methods either route
 * entities through these dictionaries or around them.
 */
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
  /// <summary>
  /// Holds no state of its own, since both methods are static. Every call rebuilds the whole text
  /// from the given context.
  /// </summary>
  public class HistoryCloneManagerWriter {

    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      // The path is joined with backslash separators and fixed Library and Model segments. For
      // OutputPath C:\out and ProjectName Demo it becomes
      // C:\out\Library\Demo\Model\HistoryCloneManager.cs. The namespace written into the file uses
      // the same ProjectName, so the folder and the namespace stay in step.
      var fileName = $@"{sourceCodeContext.OutputPath}\Library\{sourceCodeContext.Project.ProjectName}\Model\HistoryCloneManager.cs";
      // The full text is built before FileWriter.Write is reached, so if generation throws, the
      // write call is never made.
      var source = GenerateSource( sourceCodeContext );

      FileWriter.Write( fileName, source );
    }

    /// <summary>
    /// Returns the complete file text in a fixed order: usings, namespace, class header,
    /// constructors, static state, public methods, then the private helpers. Moving a block changes
    /// only where it lands in the file, as long as each block keeps its IncreaseTab and DecreaseTab
    /// pairs balanced.
    /// </summary>
    private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
      var stringWriter = new StringWriter();

      // Every IncreaseTab and DecreaseTab below acts on the object returned by CreateCopy, not on
      // sourceCodeContext itself. Each IncreaseTab is matched by a DecreaseTab before the closing
      // brace of its block. Leaving one unmatched would shift every later emitted line left or
      // right.
      var context = sourceCodeContext.CreateCopy();

      //
      // Create NameSpaces
      //
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
      // No IncreaseTab has run yet, so the using lines get the starting indentation. "".PadLeft(n)
      // yields n spaces, so an amount of 0 puts them at column zero and an amount of 4 indents
      // them by four spaces.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Concurrent;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Globalization;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Linq;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Threading;" );
      stringWriter.WriteLine();
      // The emitted code uses BaseEntity, CurrencyDefinition, CloneManager and ContextHelper
      // without declaring them. They therefore have to be reachable through these usings or
      // through the enclosing namespace.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Common.Model;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
      stringWriter.WriteLine();
      // This is the only WriteLine here that passes a format argument, so composite formatting
      // applies and {{ comes out as a single literal brace. Lines without arguments write their
      // braces as they stand. Adding an argument to any other line that contains braces would
      // require doubling them the same way.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace {0}.Model {{", context.Project.ProjectName );
      // Everything from here on sits one step inside the namespace. The matching DecreaseTab is
      // the one just before the final brace.
      context.IncreaseTab();

      //
      // Create Class Definition
      //
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class HistoryCloneManager : CloneManager {" );
      // Members of the class get a second indentation step. The DecreaseTab before the class's
      // closing brace undoes it.
      context.IncreaseTab();
      stringWriter.WriteLine();

      //
      // Create all constructor definitions
      //
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public HistoryCloneManager() { }" );
      stringWriter.WriteLine();

      // IsCopyingObjects is assigned here but not declared in the emitted class. It therefore has
      // to be a settable member inherited from CloneManager.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public HistoryCloneManager( bool isCopyingObjects ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IsCopyingObjects = isCopyingObjects;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // These two flags select the branch taken by SynchronizeComplexProperty and
      // SynchronizeComplexProperties. When both are true, the IsUpdatingClone branch is tested
      // first and wins in both methods.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public HistoryCloneManager( bool isUpdatingClone, bool isSynchronizingOriginal ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IsUpdatingClone = isUpdatingClone;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IsSynchronizingOriginal = isSynchronizingOriginal;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();


      //
      // Create all methods
      //
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Returns true if clones exist in the collection" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static bool ClonesExists {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "get {" );
      context.IncreaseTab();
      // The property uses TryGetValue rather than GetOrAdd, so reading it never creates an entry
      // for the current context. It is false when this context has no inner dictionary yet, and
      // also when that dictionary is empty, for example right after FlushCloneInstances.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ConcurrentDictionary<string, BaseEntity> threadSafeCloneList;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ThreadSafeClonedEntities.TryGetValue( contextKey, out threadSafeCloneList );" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( threadSafeCloneList == null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return false;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return !threadSafeCloneList.IsEmpty;" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Thread safe collection used to hold all clones" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      // The outer key is the value from GetContextKey. The inner key is ObjectId followed by
      // EventRegistrationId. Every emitted reader and writer obtains the outer key through
      // GetContextKey, so each session or thread works in its own inner dictionary, and entries
      // stay until FlushCloneInstances clears them.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, BaseEntity>> ThreadSafeClonedEntities = new ConcurrentDictionary<string, ConcurrentDictionary<string, BaseEntity>>();" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Thread safe collection that holds all currency definition instances" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      // Keyed the same way by context, but with CurrencyDefinition.Code as the inner key. Within
      // the emitted class it is filled only by SetCloneInstance and read only by
      // TryGetCurrencyDefinition. FlushCloneInstances leaves it as it is.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static ConcurrentDictionary<string, ConcurrentDictionary<string, CurrencyDefinition>> ThreadSafeCurrencyDefinitionInstances = new ConcurrentDictionary<string, ConcurrentDictionary<string, CurrencyDefinition>>();" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Guarantee each thread is assigned and carries a unique context key value" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[ThreadStatic]" );
      // [ThreadStatic] gives each thread its own copy of this field, and the copy starts as null
      // on every thread. An initializer would set it only for the first thread, so GetContextKey
      // assigns it lazily instead.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static string _contextKey;" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Returns a list of clones from the given list of baseEntity objects" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <typeparam name=\"T\"></typeparam>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"baseEntities\">List of base entity objects that will be cloned</param>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>A list of cloned base entity objects </returns>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override List<T> CloneInstancesList<T>( List<T> baseEntities ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var clonedEntities = new List<T>();" );
      // ToList iterates over a copy of the list, so if cloning adds to or removes from
      // baseEntities, enumeration does not fail with a modified-collection error. Output order
      // matches input order, and null items come back as null through CloneInstance. For example,
      // [a, null, b] yields [clone of a, null, clone of b].
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach ( var baseEntity in baseEntities.ToList() ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "clonedEntities.Add( CloneInstance( baseEntity ) );" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return clonedEntities;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Returns a clone from the given baseEntity object" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"baseEntity\">BaseEntity instance that will be cloned</param>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>A clone of baseEntity as long as it is not null</returns>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override T CloneInstance<T>( T baseEntity ) {" );
      context.IncreaseTab();
      // The checks run in a fixed order: null input, a clone already in progress, the untracked
      // path, and finally the tracked path. Reordering them could send a half-built entity into
      // SetCloneInstance a second time.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( baseEntity == null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Ensure that CloneManager does not get caught in circular references" );
      // IncompleteClonedEntities is keyed by ObjectId alone. SetCloneInstance and
      // CreateUntraceableClones register the empty clone there before calling Clone. A child that
      // points back to its parent therefore receives the parent's partly filled clone instead of
      // recursing without end.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( IncompleteClonedEntities.ContainsKey( baseEntity.ObjectId ) ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( T ) IncompleteClonedEntities[baseEntity.ObjectId];" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// These clones will not be added to the concurrent dictionary" );
      // On the untracked path, the clone is built fresh on every call and never stored in
      // ThreadSafeClonedEntities. HasBeenCloned, UpdateClone and ClonesExists therefore do not see
      // it.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !IsTrackingClones || IsProcessingReversalEvents ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return CreateUntraceableClones( baseEntity );" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // The key is a string concatenation, so ObjectId "A1" with EventRegistrationId "R7" gives
      // "A1R7". The same object registered under a different EventRegistrationId gets a separate
      // clone.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var key = baseEntity.ObjectId + baseEntity.EventRegistrationId;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "SetCloneInstance( key, baseEntity );" );
      stringWriter.WriteLine();

      // SetCloneInstance adds the key when it is absent and does nothing when a clone is already
      // stored. The indexer reads here therefore find an entry. Cloning the same entity twice in
      // one context returns the first stored clone, not a second one.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeCloneList = ThreadSafeClonedEntities[GetContextKey()];" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( T ) threadSafeCloneList[key];" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // Looks up the tracked clone for baseEntity in the current context and, if one is found,
      // delegates to that clone's UpdateClone with this manager. It returns null for a null entity
      // and for an entity never cloned in this context. GetOrAdd creates an empty inner dictionary
      // on first use, so even a miss leaves one behind.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override T UpdateClone<T>( T baseEntity ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( baseEntity == null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeCloneList = ThreadSafeClonedEntities.GetOrAdd( contextKey, new ConcurrentDictionary<string, BaseEntity>() );" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "BaseEntity existingCloneInstance;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeCloneList.TryGetValue( baseEntity.ObjectId + baseEntity.EventRegistrationId, out existingCloneInstance );" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( existingCloneInstance == null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( T ) existingCloneInstance.UpdateClone( baseEntity, this );" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // With an old entity A and a new entity B, the decisions run in this order. A null A gives
      // null. If A and B are the same object, A is returned. If A's clone is in progress, that
      // clone is returned. Otherwise the IsUpdatingClone branch is tried, then the
      // IsSynchronizingOriginal branch, and failing both, A is cloned as new.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override T SynchronizeComplexProperty<T>(T oldEntity, T newEntity) {" );
      context.IncreaseTab();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( oldEntity == null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      // ReferenceEquals compares identity only. Two distinct objects with equal ObjectId still go
      // on to the later branches.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (ReferenceEquals(oldEntity, newEntity)) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return oldEntity;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Ensure that CloneManager does not get caught in circular references" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (IncompleteClonedEntities.ContainsKey(oldEntity.ObjectId)) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return (T)IncompleteClonedEntities[oldEntity.ObjectId];" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Update the values of a clone.  Only used when a user stores an original of a cloned child / child list entity" );
      // Maps the new entity's ObjectId to the old entity before calling Clone on the new entity
      // with the old entity as the target. A nested reference back to the new entity then resolves
      // to the old one. A null newEntity skips this branch.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (IsUpdatingClone && oldEntity != null && newEntity != null) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IncompleteClonedEntities.Add(newEntity.ObjectId, oldEntity);" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return (T)newEntity.Clone(oldEntity, this);" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Synchronize original values with cloned values.  Only used when a user stores a child / child list entity" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (IsSynchronizingOriginal && oldEntity != null && newEntity != null) {" );
      context.IncreaseTab();
      // This mirrors the branch above with the roles swapped. The old entity's ObjectId maps to
      // the new entity, and Clone runs on the old entity with the new entity as the target.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IncompleteClonedEntities.Add(oldEntity.ObjectId, newEntity);" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return (T)oldEntity.Clone(newEntity, this);" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Create a new clone" );
      // Reached when neither flag is set or newEntity is null. oldEntity is non-null by this
      // point, so it goes through CloneInstance and follows that method's tracked or untracked
      // rules.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (oldEntity != null) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return CloneInstance(oldEntity);" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // Handles lists the way SynchronizeComplexProperty handles single entities. It always
      // returns a list, and an empty one when either input is null, so callers never receive null
      // from it.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public override List<T> SynchronizeComplexProperties<T>(List<T> oldEntities, List<T> newEntities) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var entities = new List<T>();" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (oldEntities == null || newEntities == null) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entities;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Update the values of a clone.  Only used when a user stores an original of a cloned child / child list entity" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (IsUpdatingClone) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "foreach (var oldEntity in oldEntities) {" );
      context.IncreaseTab();
      // In update mode, newEntities is not read at all. Each old entity is passed to UpdateClone,
      // and entities with no tracked clone are dropped. For example, three old entities of which
      // one was never cloned produce a list of two.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var clone = UpdateClone(oldEntity);" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (clone != null) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "entities.Add(clone);" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entities;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Synchronize original values with cloned values.  Only used when a user stores a child / child list entity" );
      // Pairing is by index and only happens when the counts match. With two old and two new
      // entities, oldEntities[0] is cloned onto newEntities[0] and oldEntities[1] onto
      // newEntities[1]. With three old and two new, this branch is skipped and the lists are
      // cloned fresh below.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (IsSynchronizingOriginal && newEntities.Count == oldEntities.Count) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "for (int i = 0; i < oldEntities.Count; i++) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "entities.Add((T)oldEntities[i].Clone(newEntities[i], this));" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entities;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Create a new clone" );
      // Reached when neither flag applies or the counts differ. An empty old list returns the
      // empty list created at the start rather than calling CloneInstancesList.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if (oldEntities.Count > 0) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return CloneInstancesList(oldEntities);" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return entities;" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///  Determine if the given entity has been cloned" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <typeparam name=\"T\"></typeparam>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"baseEntity\"></param>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns></returns>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static bool HasBeenCloned<T>( T baseEntity ) where T : BaseEntity {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
      // GetOrAdd runs before the null check on baseEntity. Even a call with null creates an empty
      // inner dictionary for the current context, which makes ClonesExists look at an existing but
      // empty dictionary.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeCloneList = ThreadSafeClonedEntities.GetOrAdd( contextKey, new ConcurrentDictionary<string, BaseEntity>() );" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return baseEntity != null && threadSafeCloneList.ContainsKey( baseEntity.ObjectId + baseEntity.EventRegistrationId );" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Flush the collection of cloned entities" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static void FlushCloneInstances() {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ConcurrentDictionary<string, BaseEntity> threadSafeCloneList;" );
      // Only the current context's clone dictionary is emptied. Its entry in
      // ThreadSafeClonedEntities stays, as do the currency definitions for that context and the
      // dictionaries of other contexts.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( ThreadSafeClonedEntities.TryGetValue( GetContextKey(), out threadSafeCloneList ) ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeCloneList.Clear();" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Attempts to get Currency Definition instance from thread safe collection.  If the instance does not exist," );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// the out parameter will be set to null;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"code\"></param>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <param name=\"currencyDefinition\"></param>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns></returns>" );
      // The out value is set to null first, so every return path leaves it assigned. A null or
      // empty code returns false without touching the dictionaries.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public static bool TryGetCurrencyDefinition( string code, out CurrencyDefinition currencyDefinition ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "currencyDefinition = null;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( code ) ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return false;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeCurrencyDefinitionList = ThreadSafeCurrencyDefinitionInstances.GetOrAdd( contextKey, new ConcurrentDictionary<string, CurrencyDefinition>() );" );
      stringWriter.WriteLine();
      // A code such as "USD" is found only after a CurrencyDefinition with that Code was cloned on
      // the tracked path in this same context. Untracked clones never reach this dictionary.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( threadSafeCurrencyDefinitionList.ContainsKey( code ) ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "currencyDefinition = threadSafeCurrencyDefinitionList[code];" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return true;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return false;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // Does nothing when the key already has a clone in this context, so a second call for the
      // same entity keeps the first clone. Otherwise it builds, fills and stores a new one.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private void SetCloneInstance<T>( string key, T baseEntity ) where T : BaseEntity {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var contextKey = GetContextKey();" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeCloneList = ThreadSafeClonedEntities.GetOrAdd( contextKey, new ConcurrentDictionary<string, BaseEntity>() );" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "BaseEntity existingCloneInstance;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeCloneList.TryGetValue( key, out existingCloneInstance );" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( existingCloneInstance == null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var newClone = baseEntity.CreateNewCloneInstance();" );
      // The empty clone is registered under ObjectId before Clone runs. This is what lets
      // CloneInstance and SynchronizeComplexProperty return it when the object graph leads back to
      // this entity during the copy.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IncompleteClonedEntities.Add( baseEntity.ObjectId, newClone );" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Clone baseEntity" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var cloneInstance = baseEntity.Clone( newClone, this );" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Add CurrencyDefinition to thread safe currency definition dictionary" );
      // The currency dictionary is keyed by the original's Code, but it stores the clone. TryAdd
      // keeps whichever clone was stored first for a code, so a later clone with the same Code
      // does not replace it.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( baseEntity is CurrencyDefinition ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var currencyDefinition = baseEntity as CurrencyDefinition;" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var threadSafeCurrencyDefinitionList = ThreadSafeCurrencyDefinitionInstances.GetOrAdd( contextKey, new ConcurrentDictionary<string, CurrencyDefinition>() );" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeCurrencyDefinitionList.TryAdd( currencyDefinition.Code, cloneInstance as CurrencyDefinition );" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      // TryAdd stores the clone only if no other call stored one under this key since the
      // TryGetValue above. In that case the earlier clone stays, and CloneInstance returns it.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "threadSafeCloneList.TryAdd( key, cloneInstance );" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      // Builds a clone without storing it in ThreadSafeClonedEntities. It still registers the
      // clone in IncompleteClonedEntities so circular references resolve as they do on the tracked
      // path.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private T CreateUntraceableClones<T>( T baseEntity ) where T : BaseEntity {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var newClone = baseEntity.CreateNewCloneInstance();" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Determine if the clone is a read only clone." );
      // The read-only flag depends only on IsTrackingClones. A clone made while reversal events
      // are being processed and tracking is on is untracked but not read-only.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( !IsTrackingClones ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "newClone.IsReadOnlyClone = true;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "IncompleteClonedEntities.Add( baseEntity.ObjectId, newClone );" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ( T ) baseEntity.Clone( newClone, this );" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Returns a ContextKey appropriate for the current context of execution" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>A value which can be used to uniquely identify an execution context</returns>" );
      // Key selection, traced case by case. In a web context with a session, the session id is
      // returned on every call and _contextKey is left as it is. In a web context without a
      // session, the thread id is recomputed and stored on every call. Outside a web context, the
      // thread id is stored once per thread and reused afterwards.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static string GetContextKey() {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var isInWebContext = IsInWebContext();" );
      // IsInWebContext is evaluated once and reused, so both checks see the same answer. Being in
      // a web context forces this block on every call, even when _contextKey is already set.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( string.IsNullOrEmpty( _contextKey ) || isInWebContext ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( isInWebContext && ContextHelper.HttpContext.Session != null ) {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Use the http SessionID if we are operating in a stateful web context" );
      // Threads serving the same session share this key, and therefore share one inner dictionary
      // in each static collection.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ContextHelper.HttpContext.Session.Id;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "else {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Use the ManagedThreadId as the context key" );
      // For managed thread id 12 this stores "12". InvariantCulture keeps the digits free of
      // culture-specific formatting, so the key matches the same thread's earlier calls.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "_contextKey = Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return _contextKey;" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
      stringWriter.WriteLine();

      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// Determine whether the code is running within the context of an HttpRequest" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "///" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// </summary>" );
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>" );
      // The check relies only on ContextHelper.HttpContext being non-null. A non-null context with
      // a null Session still counts as web, and GetContextKey then falls back to the thread id.
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private static bool IsInWebContext() {" );
      context.IncreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return ContextHelper.HttpContext != null;" );
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

      // The two final DecreaseTab calls undo the steps taken after the namespace and class
      // openings, so the closing braces line up with their opening lines.
      context.DecreaseTab();
      stringWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

      // Returns the accumulated text. Nothing is written to disk here; OutputClass does that with
      // the result.
      return stringWriter.ToString();
    }
  }
}
