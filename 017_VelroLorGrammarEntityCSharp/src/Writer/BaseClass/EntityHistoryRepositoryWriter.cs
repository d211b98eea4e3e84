/*
 * Generates the C# source of a repository base class for the target project and writes it to a
 * file under the output path. OutputClass builds the file path, gets the text from GenerateSource
 * and hands both to FileWriter.Write. GenerateSource prefixes each emitted line with spaces equal
 * to CurrentIndentationAmount, calling IncreaseTab after opening a block and DecreaseTab before
 * its closing brace, so the pairs must stay balanced. The emitted class provides generic queries
 * over EntityHistory rows. They gather the object ids an event touched, then collect each object's
 * history rows from events whose execution ended before that event, or at or after it.
 */
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
  /// <summary>
  /// Emits a fixed class body; the only project-specific inputs are the output path and the project
  /// name.
  /// </summary>
  public class EntityHistoryRepositoryWriter {
    #region Public Methods
    /// <summary>
    /// The only entry point: it builds the target path, generates the text and writes it.
    /// </summary>
    public static void OutputClass( SourceCodeContext sourceCodeContext ) {
      // Separators are literal backslashes; with OutputPath "out" and ProjectName "Shop" the file
      // is "out\Library\Shop\Repository\EntityHistoryRepository.cs".
      string baseClassFile = string.Format( "{0}\\Library\\{1}\\Repository\\EntityHistoryRepository.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );
      string sourceCode = GenerateSource( sourceCodeContext );
      FileWriter.Write( baseClassFile, sourceCode );
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Builds the whole file in memory in a StringWriter and returns it as one string, so nothing
    /// is written unless the caller does it.
    /// </summary>
    private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
      StringWriter outputStream = new StringWriter();
      // Indentation is changed only on the object returned by CreateCopy, never on the
      // sourceCodeContext passed in.
      var outputContext = sourceCodeContext.CreateCopy();
      // The WriteLine overload with an argument treats the text as a format string, so {0} becomes
      // the project name.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "using {0}.Model;", outputContext.Project.ProjectName );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "using System.Linq;" );
      outputStream.WriteLine();
      // Because this line has a format argument, the literal opening brace must be doubled as {{;
      // lines without arguments, such as the class header, write a single brace as is.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "namespace {0}.Repository {{", outputContext.Project.ProjectName );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "public class EntityHistoryRepository {" );
      outputContext.IncreaseTab();
      // The emitted method gets the impacted ids from GetImpactedObjectIds, then appends each id's
      // FindAsOfBeforeEvent rows into one list.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "protected static List<T> QueryAllAsOfBeforeEvent<T>( int eventRegistrationId, string entityName, IQueryable<T> queryAll ) where T : EntityHistory {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var eventImpactedObjectIds = GetImpactedObjectIds( eventRegistrationId, entityName, queryAll );" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var historyInstances = new List<T>();" );
      outputStream.WriteLine();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "foreach ( var eventImpactedId in eventImpactedObjectIds ) {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "historyInstances.AddRange( FindAsOfBeforeEvent( eventImpactedId, eventRegistrationId, queryAll ) );" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "return historyInstances;" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      // The emitted method returns the distinct ObjectIds of rows recorded by the given event. It
      // also adds the owner object of that event when the event's EntityName equals entityName.
      // Example: rows with ids a, a, b and owner c give a, b, c; if the names differ, a, b.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "protected static IEnumerable<string> GetImpactedObjectIds<T>( int eventRegistrationId, string entityName, IQueryable<T> queryAll ) where T : EntityHistory {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var eventImpactedObjectIds = ( from history in queryAll" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "where history.EventRegistrationId == eventRegistrationId" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "select history.ObjectId ).Distinct().ToList();" );
      outputStream.WriteLine();
      // The escaped quotes produce a comment line inside the generated code, not in this writer.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "// Ensure the event's \"owner\" Entity is included in the Impacted Id list" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var executedEventRegistration = EventRegistration.Load( eventRegistrationId );" );
      // The Contains check keeps the owner id from being listed twice when the event already wrote
      // a history row for it.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "if( executedEventRegistration.EventInformation.EntityName == entityName && !eventImpactedObjectIds.Contains( executedEventRegistration.EventInformation.EntityObjectId ) ) {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "eventImpactedObjectIds.Add( executedEventRegistration.EventInformation.EntityObjectId );" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "return eventImpactedObjectIds;" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      // Repeats the id gathering of GetImpactedObjectIds inline instead of calling it, so a change
      // to one must be copied to the other to keep both queries over the same ids.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "protected static List<T> QueryAllAsOfAfterEvent<T>( int eventRegistrationId, string entityName, IQueryable<T> queryAll ) where T : EntityHistory {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var eventImpactedObjectIds = ( from history in queryAll" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "where history.EventRegistrationId == eventRegistrationId" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "select history.ObjectId ).Distinct().ToList();" );
      outputStream.WriteLine();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "// Ensure the event's \"owner\" Entity is included in the Impacted Id list" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var executedEventRegistration = EventRegistration.Load( eventRegistrationId );" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "if ( executedEventRegistration.EventInformation.EntityName == entityName && !eventImpactedObjectIds.Contains( executedEventRegistration.EventInformation.EntityObjectId ) ) {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "eventImpactedObjectIds.Add( executedEventRegistration.EventInformation.EntityObjectId );" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var historyInstances = new List<T>();" );
      outputStream.WriteLine();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "foreach ( var eventImpactedObjectId in eventImpactedObjectIds ) {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "historyInstances.AddRange( FindAsOfAfterEvent( eventImpactedObjectId, eventRegistrationId, queryAll ) );" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "return historyInstances;" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      // Uses a strict less-than on ExecutionEndTime, so rows from the given event itself and from
      // events ending at the same instant are left out of the before set.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "private static IEnumerable<T> FindAsOfBeforeEvent<T>( string historyObjectId, int eventRegistrationId, IQueryable<T> queryAll ) where T : EntityHistory {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var executedEventRegistration = EventRegistration.Load( eventRegistrationId );" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var eventRegistrationIds = EventRegistration.QueryAll().Where( matchingEventRegistration => matchingEventRegistration.ExecutionEndTime < executedEventRegistration.ExecutionEndTime ).Select( matchingEventRegistration => matchingEventRegistration.EventRegistrationId );" );
      // eventRegistrationIds is a query, not a list, so the Contains filter is evaluated together
      // with queryAll when the result is enumerated.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "return queryAll.Where( history => history.ObjectId == historyObjectId && eventRegistrationIds.Contains( history.EventRegistrationId ) );" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();
      // The counterpart of FindAsOfBeforeEvent. It differs only in the time comparison, so the
      // boundary event lands in the after set and not the before set.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "private static IEnumerable<T> FindAsOfAfterEvent<T>( string historyObjectId, int eventRegistrationId, IQueryable<T> queryAll ) where T : EntityHistory {" );
      outputContext.IncreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var executedEventRegistration = EventRegistration.Load( eventRegistrationId );" );
      // Greater-or-equal includes the given event itself, so an object's own changes from that
      // event appear in the after result.
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "var eventRegistrationIds = EventRegistration.QueryAll().Where( matchingEventRegistration => matchingEventRegistration.ExecutionEndTime >= executedEventRegistration.ExecutionEndTime ).Select( matchingEventRegistration => matchingEventRegistration.EventRegistrationId );" );
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "return queryAll.Where( history => history.ObjectId == historyObjectId && eventRegistrationIds.Contains( history.EventRegistrationId ) );" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      // Closes the class and then the namespace. The two DecreaseTab calls bring indentation back
      // to where CreateCopy started.
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputContext.DecreaseTab();
      outputStream.WriteLine( "".PadLeft( outputContext.CurrentIndentationAmount ) + "}" );
      outputStream.WriteLine();

      // The text ends with the blank line written just above.
      return outputStream.ToString();
    }
    #endregion
  }
}
