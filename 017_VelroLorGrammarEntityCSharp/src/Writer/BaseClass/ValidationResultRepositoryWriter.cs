/*
 * Generates the C# source of a ValidationResult repository class for one project and writes it
 * under that project's output folder. OutputClass builds the target path, asks GenerateSource for
 * the full text, then passes both to FileWriter. GenerateSource writes the generated file line by
 * line into a StringWriter. It starts each line with spaces equal to the current indentation,
 * raising the indentation when it opens a namespace, class, method or block and lowering it when
 * it closes one. The generated class reads ValidationResult rows through the thread's database
 * context and writes them by building raw SQL batches keyed by an EventRegistration.
 */
using System;
using System.IO;
using System.Collections.Generic;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass	{
	///	<summary>
	///	Writes the ValidationResultRepository class that stores, updates,
	///	removes and queries ValidationResult records
	/// </summary>
	public class ValidationResultRepositoryWriter {
		/// <summary>
		/// Entry point. The target path depends on the context's OutputPath and
		/// Project.ProjectName, so both must be set before this is called. The source is built
		/// fully in memory before anything is written.
		/// </summary>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {
			// The path uses backslash separators, so an OutputPath of C:\out and a ProjectName of
			// Demo give C:\out\Library\Demo\Repository\ValidationResultRepository.cs.
			var filePath = string.Format( @"{0}\Library\{1}\Repository\ValidationResultRepository.cs", sourceCodeContext.OutputPath , sourceCodeContext.Project.ProjectName );//Create File Path
			var source = GenerateSource( sourceCodeContext );						//Create Class Source
			// FileWriter receives the finished text in one call, so an exception inside
			// GenerateSource is thrown before this method writes anything.
			FileWriter.Write( filePath, source );						//Write the File
		}
		/// <summary>
		/// Returns the whole generated file as one string. Every scope opened with IncreaseTab is
		/// closed by a matching DecreaseTab, so the indentation ends where it started. Adding a
		/// method to the output means keeping that pairing, or every later line is shifted.
		/// </summary>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
			var sourceBuilder = new StringWriter();						//init string builder
			// Indentation changes are made on the object returned by CreateCopy, not on the passed
			// sourceCodeContext, which is not used again in this method.
			var context = sourceCodeContext.CreateCopy();
            // "".PadLeft(n) yields n spaces, so each emitted line starts with as many spaces as
            // the current indentation amount; the using lines sit at the starting indentation.
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System;");			//System
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Collections.Generic;");			//System.Collections.Generic
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Globalization;");			//System.Globalization
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Text;");			//System.Text
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System.Linq;");			//System.Linq
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using VelroLor.Core.Repository;");			//VelroLor.Core.Repository
            sourceBuilder.WriteLine();
            // This line and the namespace line use the WriteLine(format, arg) overload, so {0} is
            // replaced by the project name. The generated code therefore needs a
            // {ProjectName}.Model namespace that holds ValidationResult and EventRegistration.
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using {0}.Model;" , context.Project.ProjectName);
            sourceBuilder.WriteLine();
            // The doubled brace is needed because this string is a format string: {{ emits a
            // single {. Lines written without arguments are not formatted, which is why later
            // lines can carry {0} literally for the generated code's own string.Format calls.
            // Giving one of them an argument would make those placeholders be consumed here
            // instead.
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "namespace {0}.Repository {{", context.Project.ProjectName);	//Namespace
			context.IncreaseTab();
            // DbContextManager and RepositoryStatus are used unqualified in the generated methods,
            // so they must resolve through the EntityRepository base class or the namespaces
            // imported above.
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public class ValidationResultRepository : EntityRepository {");		//Class Declaration
			context.IncreaseTab();
            // Generated read method whose entities come through AsNoTracking, so the context does
            // not track the objects it returns.
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static IQueryable<ValidationResult> NoTrackingQueryAll() {");		//declare Method
            context.IncreaseTab();
            // The context is fetched from DbContextManager.GetThreadSafeContext on every call
            // rather than held in a field; every generated data method follows the same pattern.
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return DbContextManager.GetThreadSafeContext().ValidationResult.AsNoTracking().AsQueryable();");			//Return statement
            context.DecreaseTab();
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Generated store method. It replaces all ValidationResult rows of one event
			// registration with the supplied list in a single SQL batch and returns the rows read
			// back afterwards.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static List<ValidationResult> StoreValidationResults( List<ValidationResult> modifiedValidationResults, EventRegistration eventRegistration ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var sqlStatement = new StringBuilder();");			//SaveValidationResults
			// SET XACT_ABORT ON makes SQL Server roll back the open transaction on a run-time
			// error. A failed INSERT therefore does not leave the registration with its old rows
			// deleted and only some new rows added.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"SET XACT_ABORT ON; BEGIN TRAN \" );");			//Opening Transaction
			// Order matters: the DELETE must come before the INSERTs, or the rows just inserted
			// would be removed along with the old ones.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( BuildDeleteValidationResultsSqlStatement( eventRegistration ) );");			//DELETE current ValidationResult records
			// This fragment ends with a SELECT of the registration's rows, and that SELECT is what
			// the SqlQuery call below returns. With an empty list no INSERT is emitted, so the
			// batch deletes the rows and the result comes back empty.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( BuildInsertValidationResultsSqlStatement( modifiedValidationResults, eventRegistration ) );");			//INSERT modified ValidationResult records
			// The IF/ELSE pair chooses COMMIT when @@ERROR is 0 after the preceding statement, and
			// ROLLBACK otherwise.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"IF @@ERROR = 0 \" );");			//Open IF/THEN/ELSE
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"COMMIT TRAN; \" );");			//Commit Transaction
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"ELSE \" );");			//Else
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"ROLLBACK TRAN; \" );");			//Rollback Transaction
			// SqlQuery maps the selected columns onto ValidationResult, so the table's column
			// names must match the entity's properties.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return DbContextManager.GetThreadSafeContext().ValidationResult.SqlQuery( sqlStatement.ToString() ).ToList();");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Generated update method. Each supplied result becomes one UPDATE matched on its Id,
			// and all of them are sent in a single ExecuteSqlCommand call with no BEGIN TRAN of
			// their own.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static void UpdateValidationResults( List<ValidationResult> modifiedValidationResults ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var sqlStatement = new StringBuilder();");			//UpdateValidationResults
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( BuildUpdateValidationResultsSqlStatement( modifiedValidationResults ) );");			//UPDATE ValidationResult records
			// Unlike the store method, this call returns no rows, so callers keep their own list
			// as the current state.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "DbContextManager.GetThreadSafeContext().Database.ExecuteSqlCommand( sqlStatement.ToString() );");			//Execute UPDATE statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Generated remove method. It uses the same DELETE builder as the store method, so
			// both clear exactly the rows that match the registration's EventRegistrationId.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static void RemoveValidationResults( EventRegistration eventRegistration ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var sqlStatement = new StringBuilder();");			//RemoveValidationResults
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( BuildDeleteValidationResultsSqlStatement( eventRegistration ) );");			//DELETE current ValidationResult records
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "DbContextManager.GetThreadSafeContext().Database.ExecuteSqlCommand( sqlStatement.ToString() );");			//Execute DELETE statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// This builder and the builders after it are emitted as private, so only the generated
			// class's own store, update and remove methods call them.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static string BuildDeleteValidationResultsSqlStatement( EventRegistration eventRegistration ) {");		//declare Method
			context.IncreaseTab();
			// EventRegistrationId is formatted straight into the SQL, not through ToDbValue, so it
			// appears as a bare number. An id of 42 gives DELETE FROM ValidationResult WHERE
			// EventRegistrationId = 42;
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return string.Format( \"DELETE FROM ValidationResult WHERE EventRegistrationId = {0};\", eventRegistration.EventRegistrationId );");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Builds one INSERT per result, followed by the SELECT that the store method returns.
			// Each row's EventRegistrationId comes from the eventRegistration argument, not from
			// the result object, so every inserted row belongs to that registration.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static string BuildInsertValidationResultsSqlStatement( List<ValidationResult> modifiedValidationResults, EventRegistration eventRegistration ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var sqlStatement = new StringBuilder();");			//BuildInsertValidationResultsSqlStatement
			// Inside the generated loop, one INSERT statement is appended per result, each ending
			// with the semicolon from the VALUES format.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "foreach( var modifiedValidationResult in modifiedValidationResults ) {");			//Open FOREACH block
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"INSERT INTO ValidationResult \" );");			//INSERT INTO ValidationResult
			// The fourteen columns here, the fourteen placeholders {0} to {13} in the VALUES
			// format and the fourteen value lines below must stay in the same order and count. Id
			// is not listed, so the INSERT supplies no value for it.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"( EventRegistrationId, Name, Description, IsErrorId, IsSecurityErrorId, SeverityLevel, Message, Category, Fix, TestXML, IsSuppressedId, IsOverriddenId, IsOverridableId, OverriddenByUserId ) \" );");			//Field List
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( ");			//Open format method
			context.IncreaseTab();
			// The VALUES arguments are already rendered SQL literals: strings come quoted and
			// escaped from ToDbValue, numbers come unquoted, and missing values come as NULL.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "string.Format( \"VALUES( {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13} ); \", ");			//Format literal
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "eventRegistration.EventRegistrationId, ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.Name ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.Description ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.IsErrorId ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.IsSecurityErrorId ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.SeverityLevel ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.Message ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.Category ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.Fix ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.TestXML ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.IsSuppressedId ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.IsOverriddenId ), ");			//Parameter values
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.IsOverridableId ), ");			//Parameter values
			// The last value has no trailing comma because it closes the string.Format argument
			// list.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "ToDbValue( modifiedValidationResult.OverriddenByUserId ) ");			//Parameter values
			// The three DecreaseTab calls that follow unwind, in order, the argument list, the
			// AppendLine call and the foreach block.
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + ")");			//Close format method
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + ");");			//End statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");			//Close FOREACH block
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine();");			//Blank line
			// After the loop, the same batch selects all rows of the registration, so the returned
			// list includes the rows just inserted.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"SELECT * \" );");			//SELECT
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"  FROM ValidationResult \" );");			//FROM
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \" WHERE EventRegistrationId = {0} \", eventRegistration.EventRegistrationId ) );");			//WHERE
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine();");			//Blank line
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return sqlStatement.ToString();");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Generated per-row UPDATE builder. An empty list yields an empty statement string.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static string BuildUpdateValidationResultsSqlStatement( List<ValidationResult> modifiedValidationResults ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var sqlStatement = new StringBuilder();");			//BuildUpdateValidationResultsSqlStatement
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "foreach( var modifiedValidationResult in modifiedValidationResults ) {");			//Open FOREACH block
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( \"UPDATE ValidationResult \" );");			//Update Table
			// EventRegistrationId here and Id in the WHERE line are formatted raw rather than
			// through ToDbValue, so they are written as bare numbers such as 42, with no NULL
			// handling.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"   SET EventRegistrationId = {0}, \", modifiedValidationResult.EventRegistrationId ) );");			//EventRegistrationId as int
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       Name = {0}, \", ToDbValue( modifiedValidationResult.Name ) ) );");			//Name as string
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       Description = {0}, \", ToDbValue( modifiedValidationResult.Description ) ) );");			//Description as string
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       IsErrorId = {0}, \", ToDbValue( modifiedValidationResult.IsErrorId ) ) );");			//IsErrorId as int
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       IsSecurityErrorId = {0}, \", ToDbValue( modifiedValidationResult.IsSecurityErrorId ) ) );");			//IsSecurityErrorId as int
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       SeverityLevel = {0}, \", ToDbValue( modifiedValidationResult.SeverityLevel ) ) );");			//SeverityLevel as int
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       Message = {0}, \", ToDbValue( modifiedValidationResult.Message ) ) );");			//Message as string
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       Category = {0}, \", ToDbValue( modifiedValidationResult.Category ) ) );");			//Category as string
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       Fix = {0}, \", ToDbValue( modifiedValidationResult.Fix ) ) );");			//Fix as string
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       TestXML = {0}, \", ToDbValue( modifiedValidationResult.TestXML ) ) );");			//TestXML as string
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       IsSuppressedId = {0}, \", ToDbValue( modifiedValidationResult.IsSuppressedId ) ) );");			//IsSuppressedId as int
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       IsOverriddenId = {0}, \", ToDbValue( modifiedValidationResult.IsOverriddenId ) ) );");			//IsOverriddenId as int
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       IsOverridableId = {0}, \", ToDbValue( modifiedValidationResult.IsOverridableId ) ) );");			//IsOverridableId as int
			// The last SET item has no comma because the WHERE line follows directly.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \"       OverriddenByUserId = {0} \", ToDbValue( modifiedValidationResult.OverriddenByUserId ) ) );");			//OverriddenByUserId as int
			// Each UPDATE touches only rows whose Id equals the result's Id; a result whose Id
			// matches no row changes nothing.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "sqlStatement.AppendLine( string.Format( \" WHERE Id = {0}\", modifiedValidationResult.Id ) );");			//Where Id
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");			//Close FOREACH block
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return sqlStatement.ToString();");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// String overload of the literal helper. Null becomes the keyword NULL; any other
			// value is wrapped in single quotes with each embedded quote doubled, so O'Brien
			// becomes 'O''Brien'.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static string ToDbValue( string value ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if( value == null ) {");			//Open if block
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return \"NULL\";");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");			//Close if block
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return string.Format( \"'{0}'\", value.Replace( \"'\", \"''\" ) );");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Nullable int overload. A value of 7 becomes 7, written with the invariant culture so
			// the digits do not depend on the machine's locale, and a missing value becomes NULL.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "private static string ToDbValue( int? value ) {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "if( value.HasValue ) {");			//Open if block
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return value.Value.ToString( CultureInfo.InvariantCulture );");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");			//Close if block
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return \"NULL\";");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Unlike NoTrackingQueryAll, this queryable does not call AsNoTracking, so the context
			// tracks the objects loaded through it.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static IQueryable<ValidationResult> QueryAll() {");		//declare Method
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return DbContextManager.GetThreadSafeContext().ValidationResult.AsQueryable();");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			sourceBuilder.WriteLine();
			// Generated lookup by key through the context's Find, with repository queries switched
			// off for the duration of the call.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public static ValidationResult Find( int validationResultId ) {");		//declare Method
            context.IncreaseTab();
            sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "try {");			//Open try block
            context.IncreaseTab();
			// The current QueriesAllowed value is captured before being switched off, so the line
			// after Find restores whatever it was instead of forcing it on.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var previousRepositoryStatus = RepositoryStatus.QueriesAllowed;");			//Declare variable
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "RepositoryStatus.SetToQueriesNotAllowed();");			//SetToQueriesNotAllowed
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "var validationResult = DbContextManager.GetThreadSafeContext().ValidationResult.Find( validationResultId );");			//Declare variable
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "RepositoryStatus.QueriesAllowed = previousRepositoryStatus;");			//RepositoryStatus.QueriesAllowed
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "return validationResult;");			//Return statement
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");		//Close try block
			// Any exception from the lookup is wrapped in an ApplicationException, with the
			// original kept as its inner exception.
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "catch ( Exception exception ) {");	//Open catch block
			context.IncreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "throw new ApplicationException( \"Error Retrieving ValidationResult\", exception );");				//Rethrow error
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");				//Close catch block
			// These closing steps end the Find method, then the class, then the namespace; after
			// them the indentation is back at the starting amount.
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");	
			context.DecreaseTab();
			sourceBuilder.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");		//Close block
			// The returned text is what OutputClass passes to FileWriter.
			return sourceBuilder.ToString();							//Return source
		}
	}
}
