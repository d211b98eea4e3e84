/*
 * Generates the C# source of an abstract AsyncBaseEntity class and writes it to a fixed path under
 * the context's output path. OutputClass builds that path, gets the text from GenerateSource and
 * passes both to FileWriter.Write. GenerateSource writes lines into a StringWriter and indents
 * each one with spaces from a copied context. It raises that indentation before every nested block
 * and lowers it before each closing brace, so braces line up. The emitted class routes Store and
 * Delete through ExecuteMethod, which records an EventRegistration before and after the action
 * runs.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass {
    public class AsyncBaseEntityWriter {
        /// <summary>
        /// The whole text is built in memory before FileWriter.Write is called, so a failure while
        /// generating means this call writes no file.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The path is built with backslashes, so the output location assumes Windows-style
            // path separators. For example, output path C:\out gives
            // C:\out\Library\VelroLor.Batch\Model\AsyncBaseEntity.cs.
            var filePath = string.Format( "{0}\\Library\\VelroLor.Batch\\Model\\AsyncBaseEntity.cs", sourceCodeContext.OutputPath );
            var source = GenerateSource( sourceCodeContext );
            FileWriter.Write( filePath, source );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var cSharpOutput = new StringWriter();

            // Every IncreaseTab and DecreaseTab below goes to the object returned by CreateCopy,
            // while the project name in the second using line is still read from the passed
            // context.
            var context = sourceCodeContext.CreateCopy();

            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using System;" );
            // The project's own Model namespace is imported; for example, project name Shop gives
            // "using Shop.Model;".
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "using {0}.Model;", sourceCodeContext.Project.ProjectName );
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "namespace VelroLor.Batch.Common.Model {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public abstract class AsyncBaseEntity : BaseEntity {" );
            context.IncreaseTab();

            // Store and Delete are passed as method groups, so the generated class compiles only
            // if those names resolve to methods convertible to Action<EventRegistration>.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void Save() {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecuteMethod( Store );" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "public void Remove() {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecuteMethod( Delete );" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            // The generated ExecuteMethod works in three phases: it inserts a registration, runs
            // the action with it, then stamps the end time, marks the registration complete and
            // updates it. The update is reached only if the action returns normally.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "protected static void ExecuteMethod( Action<EventRegistration> action ) {" );
            context.IncreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Create EventRegistration." );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "var eventRegistration = EventRegistration.Insert( new EventRegistration {" );
            context.IncreaseTab();
            // Each DateTime.Now is evaluated separately at run time; ExecutedDate keeps only the
            // date part, at midnight, while the other two keep the full time.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EffectiveDate = DateTime.Now," );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecutedDate = DateTime.Now.Date," );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecutionStartTime = DateTime.Now," );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventProcessId = null," );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "InputsXml = null," );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "AddedByUserId = null," );
            // The trailing comment is part of the emitted string, so it appears in the generated
            // file after the fixed value 1.
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "ExecutedByUserId = 1 // SystemUser" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "} );" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Execute action." );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "action( eventRegistration );" );
            cSharpOutput.WriteLine();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "// Complete EventRegistration." );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.ExecutionEndTime = DateTime.Now;" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "eventRegistration.IsComplete = true;" );
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "EventRegistration.Update( eventRegistration );" );
            // These three braces close ExecuteMethod, the class and the namespace, and each
            // DecreaseTab comes first so each brace lines up with the line that opened its block.
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            context.DecreaseTab();
            cSharpOutput.WriteLine( "".PadLeft( context.CurrentIndentationAmount ) + "}" );
            cSharpOutput.WriteLine();

            return cSharpOutput.ToString();
        }
    }
}
