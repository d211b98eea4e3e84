/*
 * Generates the C# source of a BaseIntersectionHistoryTableEntry model class and writes it to
 * disk. OutputClass builds the target path from the context's output path and project name, gets
 * the text from GenerateSource, then hands both to the file writer. GenerateSource emits every
 * line prefixed with spaces equal to its context's current indentation. Each IncreaseTab is paired
 * with a DecreaseTab once its nested block closes.
 */
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    public class BaseIntersectionHistoryTableEntryWriter {
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // Backslash separators put the file under Library\<ProjectName>\Model inside the
            // output path.
            string fileName = $"{sourceCodeContext.OutputPath}\\Library\\{sourceCodeContext.Project.ProjectName}\\Model\\BaseIntersectionHistoryTableEntry.cs";
            string fileContents = GenerateSource( sourceCodeContext );

            Common.Utility.FileWriter.Write( fileName, fileContents );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var codeWriter = new StringWriter();
            // GenerateSource works on a copy, so the tab changes made while nesting stay out of
            // the caller's context.
            SourceCodeContext context = sourceCodeContext.CreateCopy();

            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Xml.Serialization;" );
            codeWriter.WriteLine();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Event;" );
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using VelroLor.Core.Repository;" );
            codeWriter.WriteLine();
            // The emitted directives choose Newtonsoft.Json on NET472 and System.Text.Json on
            // NET5_0, so the JsonIgnore attribute used below resolves on either target. The using
            // line between the directives gets one extra tab.
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#if NET472" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using Newtonsoft.Json;" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#elif NET5_0" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System.Text.Json.Serialization;" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "#endif" );
            codeWriter.WriteLine();
            // Doubled braces in the interpolated string emit a single literal brace.
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + $"namespace {context.Project.ProjectName}.Model {{" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public class BaseIntersectionHistoryTableEntry : IntersectionHistoryTableEntry {" );
            codeWriter.WriteLine();
            context.IncreaseTab();

            // The emitted property keeps a backing field that the getter fills lazily from
            // WrittenByEventRegistrationId.
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "private EventRegistration _eventRegistration;" );
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "[XmlIgnore, JsonIgnore]" );
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public EventRegistration EventRegistration {" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "get {" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// During change auditing return only newly added EventRegistrations" );
            // In the emitted code, an entry with a nonzero writer id yields null while a change
            // audit is running, even if a registration is already cached.
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( RepositoryStatus.ChangeAuditInProgress && WrittenByEventRegistrationId != 0 ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return null;" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            codeWriter.WriteLine();
            // In the emitted code, loading happens only for a nonzero id, an empty cache and
            // allowed queries. A loaded value is cached, so later reads skip the load. A null
            // result leaves the field null, so the next read tries to load again.
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "if ( WrittenByEventRegistrationId != 0 && _eventRegistration == null && RepositoryStatus.QueriesAllowed ) {" );
            context.IncreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "_eventRegistration = EventRegistration.Load( WrittenByEventRegistrationId );" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "return _eventRegistration;" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            // The emitted setter stores the value directly and skips the audit and query checks.
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "set { _eventRegistration = value; }" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            // Each closing brace is written after its DecreaseTab, so it lines up with the class
            // or namespace line that opened it.
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            codeWriter.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );

            return codeWriter.ToString();
        }
    }
}
