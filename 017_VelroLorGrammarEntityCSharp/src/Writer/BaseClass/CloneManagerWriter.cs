/*
 * Generates the C# source of an abstract CloneManager base class for the project's Model namespace
 * and writes it to a file under the output path. OutputClass builds the target path and hands the
 * context to GenerateSource, which emits the text line by line into a StringWriter and returns it.
 * Indentation comes from a copied context whose tab depth is raised before each nested block and
 * lowered after it, and the pad string is rebuilt after every change. The emitted class keeps
 * per-instance copy flags and three static flags stored per execution context behind a spin lock.
 * It also declares abstract clone and synchronize methods for subclasses to supply.
 */
using System;
using System.IO;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    /// <summary>
    /// Both methods are static and there are no fields, so all working state lives in locals and in
    /// the context passed in.
    /// </summary>
    public class CloneManagerWriter {
        /// <summary>
        /// The path and the contents are both computed before FileWriter.Write is called, so
        /// nothing is written until the whole source text has been built.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext) {
            string exportLocation;

            // Backslash separators come from the verbatim string: for OutputPath C:\Out and
            // ProjectName Sample the result is C:\Out\Library\Sample\Model\CloneManager.cs.
            exportLocation = string.Format(@"{0}\Library\{1}\Model\CloneManager.cs", sourceCodeContext.OutputPath,
                                           sourceCodeContext.Project.ProjectName);
            string fileContents = GenerateSource(sourceCodeContext);
            FileWriter.Write(exportLocation, fileContents);
        }

        /// <summary>
        /// Builds the whole generated file as one string. Each emitted line is prefixed with
        /// curPad, which holds as many spaces as srcCodeCtx.CurrentIndentationAmount had when
        /// curPad was last rebuilt. Every IncreaseTab here is matched by a DecreaseTab, so the
        /// depth ends where it began.
        /// </summary>
        private static string GenerateSource(SourceCodeContext sourceCodeContext) {
            var sw = new StringWriter();
            // Tab changes below are made on the object returned by CreateCopy rather than on
            // sourceCodeContext, which is still read for the project name.
            var srcCodeCtx = sourceCodeContext.CreateCopy();

            //usings and namespace
            var curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // curPad starts at the copy's current depth, so the usings and the namespace line sit
            // at the caller's indentation; for a depth of 4 the pad is four spaces.
            sw.WriteLine("{0}using System;", curPad);
            sw.WriteLine("{0}using System.Collections.Generic;", curPad);
            sw.WriteLine("{0}using System.Globalization;", curPad);
            sw.WriteLine("{0}using System.Threading;", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}using VelroLor.Core.Configuration;", curPad);
            sw.WriteLine();
            // In composite format strings a doubled brace prints one brace, so {{ ends this line
            // with a single opening brace, and {0}}} later emits the pad followed by one closing
            // brace.
            sw.WriteLine("{0}namespace {1}.Model {{", curPad, sourceCodeContext.Project.ProjectName);
            // Raised after the namespace line so its members indent one step further. PadLeft
            // returns a fixed string, so curPad has to be rebuilt on the next line; it does not
            // follow the depth by itself.
            srcCodeCtx.IncreaseTab();

            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}/// <summary>", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine(
                "{0}/// Internal class used to ensure that multiple clones are not created for the same instance",
                curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// </summary>", curPad);
            // IDisposable is satisfied by the Dispose method emitted further down, which clears
            // IncompleteClonedEntities.
            sw.WriteLine("{0}public abstract class CloneManager : IDisposable {{", curPad);

            srcCodeCtx.IncreaseTab();

            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine();
            // These four flags are ordinary auto-properties, so each generated instance has its
            // own values, unlike the static context-keyed flags that follow.
            sw.WriteLine("{0}public bool IsUpdatingClone {{ get; set; }}", curPad);
            sw.WriteLine("{0}public bool IsSynchronizingOriginal {{ get; set; }}", curPad);
            sw.WriteLine("{0}public bool IsCopyingObjects {{ get; set; }}", curPad);
            sw.WriteLine("{0}public bool IsCopyingEnum {{ get; set; }}", curPad);
            sw.WriteLine();

            // The three static flag properties share one emitted pattern: compute a context key,
            // take the spin lock, make sure the key exists in that flag's dictionary, read or
            // write the entry, then release the lock. Only the dictionary and the default stored
            // on first read differ.
            sw.WriteLine("{0}public static bool IsTrackingClones {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}get {{", curPad);
            srcCodeCtx.IncreaseTab();

            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // The key is computed before the lock is taken, so the session or thread lookup in
            // GetContextKey runs outside the locked section.
            sw.WriteLine("{0}var contextKey = GetContextKey();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Ensure only 1 thread enters this block of code at one time", curPad);
            sw.WriteLine("{0}AcquireLock();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// If necessary, create a new instance of ContextSpecific value", curPad);
            // On the first read from a context the entry is created with true, so clone tracking
            // counts as enabled until a setter for that context stores false.
            sw.WriteLine("{0}if ( !ContextSpecificCloneTrackingValues.ContainsKey( contextKey ) ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificCloneTrackingValues.Add( contextKey, true );", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Release the lock and return the thread-safe instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}var result = ContextSpecificCloneTrackingValues[contextKey];", curPad);
            sw.WriteLine("{0}ReleaseLock();", curPad);

            sw.WriteLine();
            // The dictionary is read before ReleaseLock, inside the lock. The key was added above,
            // so the indexer finds it.
            sw.WriteLine("{0}return result;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            // The setter also goes through the lock. It adds the key when the context has no entry
            // yet and overwrites the entry otherwise, because Dictionary.Add throws on a duplicate
            // key.
            sw.WriteLine("{0}set {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);

            sw.WriteLine("{0}var contextKey = GetContextKey();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Ensure only 1 thread enters this block of code at one time", curPad);
            sw.WriteLine("{0}AcquireLock();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// If necessary, create a new instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}if ( !ContextSpecificCloneTrackingValues.ContainsKey( contextKey ) ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificCloneTrackingValues.Add( contextKey, value );", curPad);

            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            // Both branches leave exactly one entry for the key, holding value, whatever was there
            // before.
            sw.WriteLine("{0}else {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificCloneTrackingValues[contextKey] = value;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}// Release the lock and return the thread-safe instance of FranklinTermDb", curPad);
            // Release is the setter's last statement, after the dictionary write, so no other
            // caller of these properties can touch the dictionary between the ContainsKey check
            // and the write.
            sw.WriteLine("{0}ReleaseLock();", curPad);
            // Two steps back out here: this one closes the set block, and the next DecreaseTab
            // closes the property at class-member depth.
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            sw.WriteLine();

            // Same pattern as IsTrackingClones, but backed by ContextSpecificReversalProcessValues
            // and driven by SetToProcessingReversalEvents and SetToNotProcessingReversalEvents.
            sw.WriteLine("{0}public static bool IsProcessingReversalEvents {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}get {{", curPad);
            srcCodeCtx.IncreaseTab();

            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}var contextKey = GetContextKey();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Ensure only 1 thread enters this block of code at one time", curPad);
            sw.WriteLine("{0}AcquireLock();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// If necessary, create a new instance of ContextSpecific value", curPad);
            sw.WriteLine("{0}if ( !ContextSpecificReversalProcessValues.ContainsKey( contextKey ) ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // Unlike clone tracking, this flag defaults to false for a context that has never set
            // it.
            sw.WriteLine("{0}ContextSpecificReversalProcessValues.Add( contextKey, false );", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Release the lock and return the thread-safe instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}var result = ContextSpecificReversalProcessValues[contextKey];", curPad);
            sw.WriteLine("{0}ReleaseLock();", curPad);

            sw.WriteLine();
            sw.WriteLine("{0}return result;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}set {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);

            sw.WriteLine("{0}var contextKey = GetContextKey();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Ensure only 1 thread enters this block of code at one time", curPad);
            sw.WriteLine("{0}AcquireLock();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// If necessary, create a new instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}if ( !ContextSpecificReversalProcessValues.ContainsKey( contextKey ) ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificReversalProcessValues.Add( contextKey, value );", curPad);

            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine("{0}else {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificReversalProcessValues[contextKey] = value;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}// Release the lock and return the thread-safe instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}ReleaseLock();", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            sw.WriteLine();

            // Third static flag, backed by ContextSpecificCloningValues and set through
            // SetToIsCloning and SetToIsNotCloning below.
            sw.WriteLine("{0}public static bool IsCloning {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}get {{", curPad);
            srcCodeCtx.IncreaseTab();

            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}var contextKey = GetContextKey();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Ensure only 1 thread enters this block of code at one time", curPad);
            sw.WriteLine("{0}AcquireLock();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// If necessary, create a new instance of ContextSpecific value", curPad);
            sw.WriteLine("{0}if ( !ContextSpecificCloningValues.ContainsKey( contextKey ) ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // Also defaults to false, so a fresh context reports that no cloning is in progress.
            sw.WriteLine("{0}ContextSpecificCloningValues.Add( contextKey, false );", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Release the lock and return the thread-safe instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}var result = ContextSpecificCloningValues[contextKey];", curPad);
            sw.WriteLine("{0}ReleaseLock();", curPad);

            sw.WriteLine();
            sw.WriteLine("{0}return result;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}set {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);

            sw.WriteLine("{0}var contextKey = GetContextKey();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// Ensure only 1 thread enters this block of code at one time", curPad);
            sw.WriteLine("{0}AcquireLock();", curPad);
            sw.WriteLine();

            sw.WriteLine("{0}// If necessary, create a new instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}if ( !ContextSpecificCloningValues.ContainsKey( contextKey ) ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificCloningValues.Add( contextKey, value );", curPad);

            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine("{0}else {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}ContextSpecificCloningValues[contextKey] = value;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}// Release the lock and return the thread-safe instance of FranklinTermDb", curPad);
            sw.WriteLine("{0}ReleaseLock();", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            // The lock word and the three flag maps are static, so every instance and subclass in
            // one process shares them. Their entries are keyed by context, and no emitted member
            // removes them.
            sw.WriteLine("{0}private static int _isLockAcquired;", curPad);
            sw.WriteLine(
                "{0}private static readonly Dictionary<string, bool> ContextSpecificCloneTrackingValues = new Dictionary<string, bool>();",
                curPad);
            sw.WriteLine(
                "{0}private static readonly Dictionary<string, bool> ContextSpecificReversalProcessValues = new Dictionary<string, bool>();",
                curPad);
            sw.WriteLine(
                "{0}private static readonly Dictionary<string, bool> ContextSpecificCloningValues = new Dictionary<string, bool>();",
                curPad);
            sw.WriteLine();
            sw.WriteLine("{0}/// <summary>", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// Ensure that one entity is not being cloned twice", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// </summary>", curPad);
            // Unlike the flag maps, this is an instance field mapping strings to BaseEntity
            // objects. It is protected so subclasses can reach it, and the emitted base code only
            // clears it, in Dispose.
            sw.WriteLine(
                "{0}protected readonly Dictionary<string, BaseEntity> IncompleteClonedEntities = new Dictionary<string, BaseEntity>();",
                curPad);
            sw.WriteLine();
            // Dispose empties the instance map and leaves the static per-context flags as they
            // are.
            sw.WriteLine("{0}public void Dispose() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IncompleteClonedEntities.Clear();", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            // The clone and synchronize operations are declared abstract with a BaseEntity
            // constraint, so each concrete subclass must supply them.
            sw.WriteLine("{0}public abstract T CloneInstance<T>( T baseEntity ) where T : BaseEntity;", curPad);
            sw.WriteLine(
                "{0}public abstract List<T> CloneInstancesList<T>( List<T> baseEntities ) where T : BaseEntity;",
                curPad);
            sw.WriteLine("{0}public abstract T UpdateClone<T>( T baseEntity ) where T : BaseEntity;", curPad);
            sw.WriteLine(
                "{0}public abstract T SynchronizeComplexProperty<T>( T oldEntity, T newEntity ) where T : BaseEntity;",
                curPad);
            sw.WriteLine(
                "{0}public abstract List<T> SynchronizeComplexProperties<T>( List<T> oldEntities, List<T> newEntities ) where T : BaseEntity;",
                curPad);
            sw.WriteLine();
            // These static helpers assign through the property setters, so each call takes the
            // spin lock and writes the entry for the caller's context key.
            sw.WriteLine("{0}public static void SetToIsCloning() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IsCloning = true;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}public static void SetToIsNotCloning() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IsCloning = false;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            // Enable and disable write true or false for the current context only; another session
            // or thread keeps its own entry.
            sw.WriteLine("{0}public static void EnableCloneTracking() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IsTrackingClones = true;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}public static void DisableCloneTracking() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IsTrackingClones = false;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            sw.WriteLine();
            // Reversal-event helpers follow the same shape, flipping only the current context's
            // entry in ContextSpecificReversalProcessValues.
            sw.WriteLine("{0}public static void SetToProcessingReversalEvents() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IsProcessingReversalEvents = true;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}public static void SetToNotProcessingReversalEvents() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}IsProcessingReversalEvents = false;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            sw.WriteLine();
            sw.WriteLine("{0}/// <summary>", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// Pauses execution until a lock has been acquired", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// </summary>", curPad);
            // AcquireLock is not reentrant: a caller that already holds it would spin forever if
            // it entered another locked property. The locked sections emitted above call only
            // dictionary members, never another locked property.
            sw.WriteLine("{0}private static void AcquireLock() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // CompareExchange sets _isLockAcquired to 1 only when it is 0 and returns the previous
            // value. A return of 0 means this caller just took the lock and the loop ends; 1 means
            // another caller holds it and the loop tries again.
            sw.WriteLine("{0}while ( Interlocked.CompareExchange( ref _isLockAcquired, 1, 0 ) != 0 ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // SpinWait(1) pauses briefly in a busy loop without giving up the thread, then the
            // exchange is tried again.
            sw.WriteLine("{0}Thread.SpinWait( 1 );", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}/// <summary>", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// Releases the lock acquired via the AcquireLock method", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// </summary>", curPad);
            sw.WriteLine("{0}private static void ReleaseLock() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            // Writing 0 lets the next CompareExchange in a waiting caller succeed.
            sw.WriteLine("{0}_isLockAcquired = 0;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}/// <summary>", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// Returns a ContextKey appropriate for the current context of execution", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// </summary>", curPad);
            sw.WriteLine(
                "{0}/// <returns>A value which can be used to uniquely identify an execution context</returns>",
                curPad);
            // The key decides which dictionary entry a caller sees. Calls on different threads
            // within one HTTP session share values, while outside a web context each managed
            // thread has its own.
            sw.WriteLine("{0}private static string GetContextKey() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}// Use the http SessionID if we are operating in a stateful web context", curPad);
            // Session is checked only after HttpContext is known to be non-null, because &&
            // short-circuits. A request without session state therefore falls through to the
            // thread id.
            sw.WriteLine("{0}if ( IsInWebContext() && ContextHelper.HttpContext.Session != null ) {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}return ContextHelper.HttpContext.Session.Id;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine(
                "{0}// If not in a stateful web context, then use the ManagedThreadId as the context key", curPad);
            // Formatted with the invariant culture so the digits do not depend on the current
            // culture; for managed thread 7 the key is the string 7.
            sw.WriteLine(
                "{0}return Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );",
                curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);
            sw.WriteLine();
            sw.WriteLine("{0}/// <summary>", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// Determine whether the code is running within the context of an HttpRequest", curPad);
            sw.WriteLine("{0}///", curPad);
            sw.WriteLine("{0}/// </summary>", curPad);
            sw.WriteLine(
                "{0}/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>",
                curPad);
            // Returns true whenever ContextHelper.HttpContext is non-null; GetContextKey combines
            // this with its own session check.
            sw.WriteLine("{0}private static bool IsInWebContext() {{", curPad);
            srcCodeCtx.IncreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}return ContextHelper.HttpContext != null;", curPad);
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            // Closes the class and then the namespace, bringing the depth back to the copy's
            // starting value.
            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            srcCodeCtx.DecreaseTab();
            curPad = "".PadLeft(srcCodeCtx.CurrentIndentationAmount);
            sw.WriteLine("{0}}}", curPad);

            // Returns the accumulated text for OutputClass to write; nothing is written to the
            // StringWriter after this point.
            return sw.ToString();
        }
    }
}
