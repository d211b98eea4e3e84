/*
 * Generates the C# source text of a fixed EntityHistory model class and writes it to a file under
 * the project's output folder. OutputClass builds the target path from the context's output path
 * and project name, asks GenerateSource for the text, and hands both to FileWriter. GenerateSource
 * writes every line of the generated class into a StringWriter, using the context's indentation
 * amount to pad each line. Nothing about the generated class depends on the project beyond its
 * namespace name and the starting indentation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Entity.CSharp.Writer;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    /// <summary>
    /// Has only static members and keeps no state between calls, so it can be used without creating
    /// an instance.
    /// </summary>
    public class EntityHistoryWriter
	{

		/// <summary>
		///     Generate the output source file.
		/// </summary>
		/// <param name="sourceCodeContext">current source code context</param>
		public static void OutputClass( SourceCodeContext sourceCodeContext ) {

			// The path is joined with backslashes; for example, output path "Out" and project
			// "Shop" give "Out\Library\Shop\Model\EntityHistory.cs".
			string outputFile = string.Format( @"{0}\Library\{1}\Model\EntityHistory.cs",
			 sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName );

			// The whole source is built in memory first, so the file write happens only after
			// generation has finished without an exception.
			string sourceCode = GenerateSource( sourceCodeContext );

			FileWriter.Write( outputFile, sourceCode );
		}

		/// <summary>
		///     Generates source code for entity definition.
		///     Generates to inside namespace {namespace}.Model
		/// </summary>
		/// <param name="sourceCodeContext">current source code context</param>
		/// <returns>generated source code string</returns>
		private static string GenerateSource( SourceCodeContext sourceCodeContext ) {

			// Collects all generated lines; each WriteLine adds the platform newline after the
			// padded text.
			StringWriter sw = new StringWriter();
			// All later indentation changes go through this working context; only the namespace
			// line reads the indentation of the context passed in.
			SourceCodeContext workingDocumentContext = sourceCodeContext.CreateCopy();

			sw.WriteLine( "using System;" );
			sw.WriteLine( "using System.Collections.Generic;" );
			sw.WriteLine( "using System.Linq;" );
			sw.WriteLine( "using VelroLor.Core.Repository;" );
			sw.WriteLine( "using VelroLor.Core.Model;" );
			sw.WriteLine( "using VelroLor.Core.Event;" );
			sw.WriteLine();
			// This is the only line written as a format string, so its brace is doubled to come
			// out as a single "{"; the other lines use the single-argument WriteLine, which prints
			// braces as they are.
			sw.WriteLine("".PadLeft(sourceCodeContext.CurrentIndentationAmount) + "namespace {0}.Model {{", sourceCodeContext.Project.ProjectName);
			// Each IncreaseTab below is matched by a DecreaseTab, 18 of each, so the closing
			// braces at the end line up with the lines that opened them.
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public class EntityHistory : PersistableEntity {");
			workingDocumentContext.IncreaseTab();

			// The generated backing field lets the property setter run extra logic instead of
			// using an auto-property.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "private int _eventRegistrationId;");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public int EventRegistrationId {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "get { return _eventRegistrationId; }");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "set {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "_eventRegistrationId = value;");
			// Setting EventRegistrationId in the generated class also sets AsOfEventRegistrationId
			// to the same value, while setting AsOfEventRegistrationId directly leaves
			// EventRegistrationId unchanged.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "AsOfEventRegistrationId = value;");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();

			// These generated members are plain auto-properties with no logic behind them.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public int Id { get; set; }");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public int Version { get; set; }");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public int AsOfEventRegistrationId { get; set; }");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public string Operation { get; set; }");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "internal DateTime? LoadedTime { get; set; }");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "#region Not Implemented Support");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public override int GetPrimaryKeyIdValue() {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "throw new NotImplementedException();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "protected override List<EntityAttribute> BuildAttributeList() {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "throw new NotImplementedException();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public override void PrepareHistoryForStore() {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "throw new NotImplementedException();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public override void RefreshHistory() {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "throw new NotImplementedException();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public override void Store( ALDENOREventRegistration aldeNorEventRegistration ) {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "throw new NotImplementedException();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public override bool Equals( ALDENOREntity other ) {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "throw new NotImplementedException();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "#endregion");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "#region Lazy Loading Support");
			sw.WriteLine();
			// Cache for the lazily loaded registration; the property below fills it at most once
			// while it stays non-null.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "private EventRegistration _eventRegistration;");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public EventRegistration EventRegistration {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "get {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "// During change auditing return only newly added EventRegistrations");
			// In the generated getter, a change audit in progress with a nonzero id yields null
			// without touching the cache.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "if ( RepositoryStatus.ChangeAuditInProgress && EventRegistrationId != 0 ) {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "return null;");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();
			// The generated getter loads only when there is an id to load, nothing is cached yet,
			// and the repository allows queries; if queries are not allowed it returns whatever is
			// cached, which may be null.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "if ( EventRegistrationId != 0 && _eventRegistration == null && RepositoryStatus.QueriesAllowed ) {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "_eventRegistration = EventRegistration.Load( EventRegistrationId );");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "return _eventRegistration;");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "set {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "_eventRegistration = value;");
			// In the generated setter, assigning null clears the cache but leaves
			// EventRegistrationId and AsOfEventRegistrationId as they were; assigning an object
			// copies its id, which through the id setter also updates AsOfEventRegistrationId.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "if ( value != null ) {");
			workingDocumentContext.IncreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "EventRegistrationId = value.EventRegistrationId;");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "#endregion");
			sw.WriteLine();

			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "#region Load Support");
			sw.WriteLine();
			// The generated method picks the newest history row of one entity whose registration
			// ended at or before the given time.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public static T LoadHistoricVersion<T>( int id, IQueryable<T> queryAll, DateTime executionEndTime ) where T : EntityHistory {");
			workingDocumentContext.IncreaseTab();
			// Filtering to end times not after the cutoff and sorting newest first makes
			// FirstOrDefault return the latest such version, or null if none exists; for rows
			// ending at times 1, 3 and 5 and a cutoff of 4, the row ending at 3 is returned.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "return queryAll.Where( history => history.Id == id && history.EventRegistration.ExecutionEndTime <= executionEndTime ).OrderByDescending( history => history.EventRegistration.ExecutionEndTime ).FirstOrDefault();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();
			// The generated method is the many-id form of LoadHistoricVersion and returns a list
			// instead of a single row.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "public static List<T> LoadHistoricVersions<T>( List<int> ids, IQueryable<T> queryAll, DateTime executionEndTime ) where T : EntityHistory {");
			workingDocumentContext.IncreaseTab();
			// The expression is split across two generated lines, so the "==" at the end of this
			// line continues on the next one with the same padding.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "return queryAll.Where( history => ids.Contains( history.Id ) && history.EventRegistration.ExecutionEndTime ==");
			// For each candidate row, the subquery takes the maximum end time not after the cutoff
			// for that row's id, and only rows matching that maximum are kept; ids with no version
			// before the cutoff produce no row, and two rows of one id sharing the maximum end
			// time are both returned.
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "queryAll.Where( relevantHistory => relevantHistory.Id == history.Id && relevantHistory.EventRegistration.ExecutionEndTime <= executionEndTime ).Max( relevantHistory => relevantHistory.EventRegistration.ExecutionEndTime ) ).ToList();");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			sw.WriteLine();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "#endregion");
			sw.WriteLine();

			// The two final decreases step back out of the class body and then out of the
			// namespace, so each closing brace sits at the indentation of its opening line.
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");
			workingDocumentContext.DecreaseTab();
			sw.WriteLine("".PadLeft(workingDocumentContext.CurrentIndentationAmount) + "}");

			// The caller receives the complete file text, ending with the newline written after
			// the namespace's closing brace.
			return sw.ToString();
		}
	}

}
