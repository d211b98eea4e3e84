/*
 * Produces the text of a C# class named ServiceModelFactory and writes it to disk: OutputClass
 * builds the target path, GenerateSource builds the text, and FileWriter.Write stores it.
 * GenerateSource writes each line with leading spaces equal to the context's current indentation,
 * raising it after the opening braces it writes and lowering it before the closing ones. The
 * generated class keeps a static two-level concurrent cache, keyed first by an execution-context
 * key and then by entity ObjectId. Its public methods map an entity to a service model through
 * reflection, creating, caching and initialising it, and map a service model back to an entity
 * through its Convert method.
 */
using System;
using System.IO;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
  /// <summary>
  /// Holds no state of its own, so every call depends only on the SourceCodeContext passed in;
  /// OutputClass is the entry point and GenerateSource does the text building.
  /// </summary>
  public class ServiceModelFactoryWriter
  {
    /// <summary>
    /// Builds the whole source text first and writes it only afterwards, so an exception while
    /// generating happens before FileWriter.Write is reached.
    /// </summary>
    public static void OutputClass( SourceCodeContext sourceCodeContext )
    {
      // The parts are joined with no separator added, so OutputPath is used as given; for example,
      // OutputPath "C:\Gen" and ProjectName "Shop" give
      // "C:\Gen\Library\Shop\Factory\ServiceModelFactory.cs", and a trailing backslash on
      // OutputPath would give a doubled one.
      string fileFullPath = $"{sourceCodeContext.OutputPath}{@"\Library\"}{sourceCodeContext.Project.ProjectName}{@"\Factory\ServiceModelFactory.cs"}";

      string source = GenerateSource( sourceCodeContext );

      FileWriter.Write( fileFullPath, source );
    }

    /// <summary>
    /// Returns the complete file text, written top to bottom in a fixed order: usings, namespace,
    /// class, cache field, the public methods, the private reflection helpers, the context-key
    /// helpers, then the closing braces.
    /// </summary>
    private static string GenerateSource( SourceCodeContext sourceCodeContext )
    {
      StringWriter stringWriter = new StringWriter();

      // All IncreaseTab and DecreaseTab calls below go to the object CreateCopy returns, never to
      // sourceCodeContext, and the whole file starts at whatever indentation the passed context
      // holds.
      SourceCodeContext currentSourceCodeContext = sourceCodeContext.CreateCopy();

      // An empty string padded to the indentation amount gives that many spaces; for example, an
      // amount of 4 gives "    " and an amount of 0 gives "", leaving the using lines flush left.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}using System;" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}using System.Collections.Concurrent;" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}using System.Globalization;" );
      // Concurrent supplies ConcurrentDictionary, Globalization supplies CultureInfo and Threading
      // supplies Thread, all three being used by the code generated further down; System supplies
      // Type and Activator.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}using System.Threading;" );

      stringWriter.WriteLine();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}using VelroLor.Core.Configuration;" );

      stringWriter.WriteLine();

      // The model namespace comes from the project name, so a project named "Shop" gets "using
      // Shop.Model;".
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}using {currentSourceCodeContext.Project.ProjectName}.Model;" );

      stringWriter.WriteLine();
      // In an interpolated string "{{" writes a single brace, so this line writes "namespace
      // Shop.Factory {" for a project named "Shop"; the IncreaseTab that follows nests everything
      // inside the namespace by one level.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}namespace {currentSourceCodeContext.Project.ProjectName}.Factory {{" );
      currentSourceCodeContext.IncreaseTab();

      // Opens the generated class; this brace and the namespace brace are closed by the last two
      // DecreaseTab and brace pairs at the end of the method.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}public class ServiceModelFactory {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Thread safe collection used to hold all initialized models." );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      // The static readonly field is one dictionary shared by every caller of the generated class:
      // the outer key is the string from GetContextKey, the inner key is an entity ObjectId, and
      // the value is the service model instance created for it.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, object>> ThreadSafeInitializedModels = new ConcurrentDictionary<string, ConcurrentDictionary<string, object>>();" );

      stringWriter.WriteLine();

      #region FlushInitializedModels Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Flush the collection of initialized models" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      // Only the entry for the caller's own context key is touched; entries cached under other
      // session ids or thread ids stay in place.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}public static void FlushInitializedModels() {{" );
      currentSourceCodeContext.IncreaseTab();

      // Flushing removes the current context's outer entry and clears its inner dictionary; the
      // next CreateServiceModel adds a new entry for the key.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"if ( ThreadSafeInitializedModels.TryRemove( GetContextKey(), out var threadSafeInitializedModelsList ) ) {" );
      currentSourceCodeContext.IncreaseTab();

      // Clearing the removed inner dictionary also empties it for any caller that fetched the same
      // dictionary before it was removed.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}threadSafeInitializedModelsList.Clear();" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region CreateServiceModel Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Creates an instance of a Service Model class" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"entity\">Entity used to create a service model instance</param>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>An instantiated instance of the requested service model class</returns>" );
      // Returns null for a null entity, and can also return null further down when no service
      // model type is found for the entity.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}public static object CreateServiceModel( BaseEntity entity ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( entity == null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return null;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      stringWriter.WriteLine();

      // Null has already been filtered out here, so the reflection helper can read entity.ObjectId
      // and entity.GetTypeName() without checking them.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return CreateServiceModelUsingReflection( entity );" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region ConvertToEntity Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Convert a service model instance to an entity." );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"serviceModel\">Service model used to convert to an entity instance</param>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>A converted entity from a service model instance</returns>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}public static BaseEntity ConvertToEntity( object serviceModel ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( serviceModel == null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return null;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      stringWriter.WriteLine();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return ConvertToBaseEntityUsingReflection( serviceModel );" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region CreateServiceModelUsingReflection Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Creates a service model instance using reflection." );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"entity\">Entity used to create a service model instance.</param>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>An instantiated instance of the requested service model class</returns>" );
      // Works in three steps: look for a cached model for this context and ObjectId, otherwise
      // resolve the service model type from the entity's type name, then create, cache and
      // initialise a new instance.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static object CreateServiceModelUsingReflection( BaseEntity entity ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var contextKey = GetContextKey();" );
      // The new inner dictionary passed to GetOrAdd is built on every call and kept only when no
      // entry exists yet for this context key.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var threadSafeInitializedModelsList = ThreadSafeInitializedModels.GetOrAdd( contextKey, new ConcurrentDictionary<string, object>() );" );
      // The lookup key is the entity's ObjectId alone, so two different entity objects with the
      // same ObjectId in the same context get the same model; a null ObjectId would make
      // ConcurrentDictionary throw ArgumentNullException.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}threadSafeInitializedModelsList.TryGetValue( entity.ObjectId, out var existingServiceModel );" );

      stringWriter.WriteLine();

      // TryGetValue leaves existingServiceModel null on a miss, so this one check covers both a
      // missing key and a stored null value.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( existingServiceModel != null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return existingServiceModel;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      stringWriter.WriteLine();

      // GetTypeName's result goes through the ".Model" to ".Service.Model" rewrite; for example,
      // "Shop.Model.Order" becomes "Shop.Service.Model.Order".
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var serviceModelFullyQualifiedName = GetServiceModelFullyQualifiedName( entity.GetTypeName() );" );
      // This overload of Type.GetType returns null instead of throwing when the type is not found,
      // and a name with no assembly part is looked up only in the calling assembly and the core
      // library.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var serviceModelType = Type.GetType( serviceModelFullyQualifiedName );" );
      // When no type is found, null is returned and nothing is cached, so every later call for the
      // same entity repeats the lookup.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( serviceModelType == null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return null;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      stringWriter.WriteLine();

      // Activator.CreateInstance needs a public parameterless constructor on the service model
      // type and throws MissingMethodException without one.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var serviceModel = Activator.CreateInstance( serviceModelType );" );
      // The instance is cached before Initialize runs, so a nested CreateServiceModel call for the
      // same ObjectId made while Initialize is running gets this same instance instead of creating
      // another one.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}threadSafeInitializedModelsList.TryAdd( entity.ObjectId, serviceModel );" );
      // Initialize runs only for newly created models; a cache hit above returns the model without
      // calling it again.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}InvokeInitializeMethod( ref serviceModel, entity );" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return serviceModel;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region GetServiceModelFullyQualifiedName Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Gets the service model fully qualified name." );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"baseEntityFullyQualifiedName\">Entity fully qualified name used to get service model fully qualified name.</param>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>The service model fully qualified name.</returns>" );
      // String.Replace rewrites every occurrence of ".Model", not just the first, and a name
      // without ".Model" comes back unchanged.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static string GetServiceModelFullyQualifiedName( string baseEntityFullyQualifiedName ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return baseEntityFullyQualifiedName.Replace( \".Model\", \".Service.Model\" );" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region ConvertToBaseEntityUsingReflection Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Converts a service model instance to an entity using reflection." );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"serviceModel\">Service model used to call the convert method.</param>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>A converted entity from a service model instance</returns>" );
      // Calls the service model's own Convert method and returns its result as a BaseEntity, or
      // null when the type has no public method of that name.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static BaseEntity ConvertToBaseEntityUsingReflection( object serviceModel ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var serviceModelType = serviceModel.GetType();" );
      // GetMethod with a name only finds public members and throws AmbiguousMatchException if the
      // type has more than one public method named Convert.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var convertMethod = serviceModelType.GetMethod( \"Convert\" );" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( convertMethod == null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return null;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      // The model is both the target of the call and its single argument, so an instance Convert
      // receives the model twice, while a static Convert ignores the target and uses only the
      // argument.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var convertParameters = new object[] {{" );
      currentSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}serviceModel" );
      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"};" );
      // A null result passes through the cast as null, and a result that is not a BaseEntity makes
      // the cast throw InvalidCastException.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return ( BaseEntity ) convertMethod.Invoke( serviceModel, convertParameters );" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region InvokeInitializeMethod Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Initializes a service model instance from an entity using reflection." );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"serviceModel\">Service model used to call the convert method.</param>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <param name=\"entity\">Entity used to initialize a service model instance.</param>" );
      // Looks up a public Initialize method on the model's runtime type and calls it with the
      // entity; the model is passed by reference.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static void InvokeInitializeMethod( ref object serviceModel, BaseEntity entity ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var serviceModelType = serviceModel.GetType();" );
      // The parameter type searched for is the entity's runtime type, obtained from
      // entity.GetType(), not the declared BaseEntity type.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var initializeMethod = serviceModelType.GetMethod( \"Initialize\", new Type[] {{ entity.GetType() }} );" );

      // When no matching Initialize exists, the model is left as the constructor made it, and it
      // stays cached and is still returned by the caller.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( initializeMethod != null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}var initializeParameters = new object[] {{" );
      currentSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}entity" );
      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"};" );
      // Any exception thrown inside Initialize reaches the caller wrapped in a
      // TargetInvocationException, and the model is already in the cache by then.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}initializeMethod.Invoke( serviceModel, initializeParameters );" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region GetContext Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Returns a ContextKey appropriate for the current context of execution" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>A value which can be used to uniquely identify an execution context</returns>" );
      // The key chooses which inner cache dictionary is used, so models are shared within one HTTP
      // session or, outside the web, within one managed thread.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static string GetContextKey() {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}// Use the http SessionID if we are operating in a stateful web context" );
      // The && stops evaluation when IsInWebContext is false, so Session is never read from a null
      // HttpContext.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}if ( IsInWebContext() && ContextHelper.HttpContext.Session != null ) {{" );
      currentSourceCodeContext.IncreaseTab();

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return ContextHelper.HttpContext.Session.Id;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}// If not in a stateful web context, then use the ManagedThreadId as the context key" );
      // With the invariant culture, thread id 12 always becomes "12", whatever the current
      // culture; models cached on one thread are not visible under another thread's key.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return Thread.CurrentThread.ManagedThreadId.ToString( CultureInfo.InvariantCulture );" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      stringWriter.WriteLine();

      #region IsInWebContext Method

      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// Determine whether the code is running within the context of an HttpRequest" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}///" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// </summary>" );
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}/// <returns>True if the code is within the context of an HttpRequest, False otherwise</returns>" );
      // The only web check is whether ContextHelper.HttpContext is non-null; whether a session
      // exists is checked separately in GetContextKey.
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}private static bool IsInWebContext() {{" );
      currentSourceCodeContext.IncreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}return ContextHelper.HttpContext != null;" );

      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      #endregion

      // Undoes the IncreaseTab made after the class line, so the class's closing brace lines up
      // with its opening line.
      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      // Undoes the IncreaseTab made after the namespace line, bringing the indentation back to
      // where it started before the namespace's closing brace.
      currentSourceCodeContext.DecreaseTab();
      stringWriter.WriteLine( $"{"".PadLeft( currentSourceCodeContext.CurrentIndentationAmount )}" + @"}" );

      // Ends the generated file with an empty line after the namespace's closing brace.
      stringWriter.WriteLine( $"" );

      // Returns all the text written so far; OutputClass passes it unchanged to FileWriter.Write.
      return stringWriter.ToString();
    }
  }
}
