/*
 * Generates the C# source for a static EventProcessHistoryRepository class and writes it under the
 * project's Repository folder. OutputClass builds the target path, asks GenerateSource for the
 * text and hands both to FileWriter.Write. GenerateSource writes the text line by line into a
 * StringWriter. Each line is prefixed with spaces taken from a SourceCodeContext copy, whose tab
 * level goes up after each opening brace and down before each closing one. The emitted methods
 * read and add EventProcessHistory rows through DbContextManager.GetThreadSafeContext().
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    public class EventProcessHistoryRepositoryWriter
    {
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // The separators are backslashes, so with OutputPath "gen" and ProjectName "Shop" the
            // path is gen\Library\Shop\Repository\EventProcessHistoryRepository.cs.
            string filePath = string.Format("{0}\\Library\\{1}\\Repository\\EventProcessHistoryRepository.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
            string sourceCode = GenerateSource(sourceCodeContext);
            FileWriter.Write(filePath, sourceCode);
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter writer = new StringWriter();

            // Every IncreaseTab and DecreaseTab below acts on the object CreateCopy returns, and
            // the first lines use whatever indentation sourceCodeContext already held.
            SourceCodeContext codeContext = sourceCodeContext.CreateCopy();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using System.Linq;");
            writer.WriteLine();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"using {0}.Model;", codeContext.Project.ProjectName);
            writer.WriteLine();

            // Because a format argument is passed, WriteLine treats this text as a format string,
            // so {{ emits a single brace; the class line below has no arguments and its lone brace
            // is written as is.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "namespace {0}.Repository {{", codeContext.Project.ProjectName);
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public class EventProcessHistoryRepository {");
            codeContext.IncreaseTab();

            //FindAll
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static IQueryable<EventProcessHistory> FindAll() {");
            codeContext.IncreaseTab();

            // FindAll, Find and PrepareForStore are the names the class generated by
            // EventProcessHistoryWriter calls, so renaming them here breaks that output.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return DbContextManager.GetThreadSafeContext().EventProcessHistory.AsQueryable();");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            //Find
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static EventProcessHistory Find( int id ) {");
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return DbContextManager.GetThreadSafeContext().EventProcessHistory.Find( id );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            //PrepareForStore
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "internal static void PrepareForStore( EventProcessHistory modifiedEventProcessHistory, EventRegistration eventRegistration ) {");
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"DbContextManager.GetThreadSafeContext().EventProcessHistory.Add( modifiedEventProcessHistory );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");


            // The two decreases close the class and then the namespace, each brace lined up with
            // its opening line, and they return the tab level to where the copy started.
            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            return writer.ToString();
        }
    }
}
