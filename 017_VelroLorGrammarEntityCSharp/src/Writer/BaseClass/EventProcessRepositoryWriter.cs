/*
 * Generates the EventProcessRepository class source and writes it to the project's Repository
 * folder through OutputClass, GenerateSource and FileWriter.Write, like the sibling writers. The
 * emitted class derives from EntityRepository. It imports VelroLor.Core.Repository alongside
 * System, System.Data, System.Linq and System.Transactions. It emits a query over all EventProcess
 * rows, a lookup by id that wraps any failure, and a store method that forwards to Store.
 * Indentation comes from a SourceCodeContext copy, raised after each opening brace and lowered
 * before each closing one.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    public class EventProcessRepositoryWriter
    {
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // With OutputPath "gen" and ProjectName "Shop" this gives
            // gen\Library\Shop\Repository\EventProcessRepository.cs.
            string filePath = string.Format("{0}\\Library\\{1}\\Repository\\EventProcessRepository.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
            string sourceCode = GenerateSource(sourceCodeContext);
            FileWriter.Write(filePath, sourceCode);
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter writer = new StringWriter();

            SourceCodeContext codeContext = sourceCodeContext.CreateCopy();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using System;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using System.Data;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using System.Linq;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using System.Transactions;");
            writer.WriteLine();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using VelroLor.Core.Repository;");
            writer.WriteLine();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"using {0}.Model;", codeContext.Project.ProjectName);
            writer.WriteLine();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "namespace {0}.Repository {{", codeContext.Project.ProjectName);
            codeContext.IncreaseTab();

            // This line has no format arguments, so its single brace is written literally; the
            // namespace line above needs {{ because it is formatted with the project name.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public class EventProcessRepository : EntityRepository {");
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static IQueryable<EventProcess> QueryAll() {");
            codeContext.IncreaseTab();

            // The generated QueryAll returns the context's EventProcess set as an IQueryable. The
            // history repository names the equivalent method FindAll, so callers of the two
            // repositories use different names.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return DbContextManager.GetThreadSafeContext().EventProcess.AsQueryable();");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static EventProcess Find( int eventProcessId ) {");
            codeContext.IncreaseTab();

            // Any exception thrown by the context lookup is caught and rethrown as an
            // ApplicationException with the message Error Retrieving EventProcess and the original
            // exception as its InnerException.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "try {");
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return DbContextManager.GetThreadSafeContext().EventProcess.Find( eventProcessId );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "catch ( Exception exception ) {");
            codeContext.IncreaseTab();

            // Inside the verbatim string each doubled quote emits one quote, producing an ordinary
            // C# string literal in the output.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"throw new ApplicationException( ""Error Retrieving EventProcess"", exception );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            //StoreEventProcess
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static EventProcess StoreEventProcess( EventProcess modifiedEventProcess, EventRegistration eventRegistration ) {");
            codeContext.IncreaseTab();

            // Store is called unqualified, so the output compiles only if a Store taking these two
            // arguments is reachable from EntityRepository.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "return Store( modifiedEventProcess, eventRegistration );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");


            // Closing the class and then the namespace brings the tab level back to the copy's
            // starting value.
            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            return writer.ToString();
        }
    }
}
