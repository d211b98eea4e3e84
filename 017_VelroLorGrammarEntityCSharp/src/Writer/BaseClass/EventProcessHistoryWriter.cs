/*
 * Generates the EventProcessHistory model class source and writes it to the project's Model
 * folder, following the same OutputClass, GenerateSource and FileWriter.Write path as the
 * repository writers. The emitted class derives from EntityHistory. It has an empty constructor,
 * one that snapshots an EventProcess's fields, and properties with protected setters. Its static
 * Load and QueryAll and its instance PrepareForStore delegate to EventProcessHistoryRepository.
 * The method names and parameter lists emitted here must therefore match those produced by
 * EventProcessHistoryRepositoryWriter.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;
using System.IO;

namespace VelroLor.Grammar.Entity.CSharp.Writer.BaseClass
{
    public class EventProcessHistoryWriter
    {
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // With OutputPath "gen" and ProjectName "Shop" this gives
            // gen\Library\Shop\Model\EventProcessHistory.cs.
            string filePath = string.Format("{0}\\Library\\{1}\\Model\\EventProcessHistory.cs", sourceCodeContext.OutputPath, sourceCodeContext.Project.ProjectName);
            string sourceCode = GenerateSource(sourceCodeContext);
            FileWriter.Write(filePath, sourceCode);
        }

        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter writer = new StringWriter();

            SourceCodeContext codeContext = sourceCodeContext.CreateCopy();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "using System.Linq;");
            writer.WriteLine();

            // The Repository namespace is imported because Load, QueryAll and PrepareForStore in
            // the emitted class call EventProcessHistoryRepository.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"using {0}.Repository;", codeContext.Project.ProjectName);
            writer.WriteLine();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "namespace {0}.Model {{", codeContext.Project.ProjectName);
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public class EventProcessHistory : EntityHistory {");
            codeContext.IncreaseTab();

            // An empty-bodied parameterless constructor is emitted next to the copying one, so the
            // class can also be created without an EventProcess.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public EventProcessHistory() {}");
            writer.WriteLine();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public EventProcessHistory( EventProcess eventProcess ) {");
            codeContext.IncreaseTab();

            // The constructor copies each value once, so the history object keeps what the
            // EventProcess held at construction. Id and ObjectId are assigned but are not among
            // the properties emitted below, so the output compiles only if EntityHistory supplies
            // them.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "Id = eventProcess.Id;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "Name = eventProcess.Name;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "DisplayName = eventProcess.DisplayName;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "Tags = eventProcess.Tags;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "ExecutionPriority = eventProcess.ExecutionPriority;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "InputView = eventProcess.InputView;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "ResultView = eventProcess.ResultView;");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "ObjectId = eventProcess.ObjectId;");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            // With protected setters, code other than the class and its subclasses cannot change
            // these after construction. ExecutionPriority is emitted as int? and can therefore
            // hold null.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public string Name { get; protected set; }");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public string DisplayName { get; protected set; }");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public string Tags { get; protected set; }");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public int? ExecutionPriority { get; protected set; }");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public string InputView { get; protected set; }");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public string ResultView { get; protected set; }");
            writer.WriteLine();

            //Load
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static EventProcessHistory Load( int eventProcessId ) {");
            codeContext.IncreaseTab();

            // Load treats id 0 as no record and returns null without querying. For example,
            // Load(0) gives null, while Load(5) forwards 5 to EventProcessHistoryRepository.Find.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "if ( eventProcessId == 0 ) {");
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return null;");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "else {");
            codeContext.IncreaseTab();

            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return EventProcessHistoryRepository.Find( eventProcessId );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            //QueryAll
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "public static IQueryable<EventProcessHistory> QueryAll() {");
            codeContext.IncreaseTab();

            // QueryAll returns the repository's IQueryable unchanged, so filters a caller adds are
            // composed onto that query.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"return EventProcessHistoryRepository.FindAll();");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");
            writer.WriteLine();


            //PrepareForStore
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "internal void PrepareForStore( EventRegistration eventRegistration ) {");
            codeContext.IncreaseTab();

            // The instance passes itself as the first argument, matching the repository's
            // (EventProcessHistory, EventRegistration) parameter order.
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + @"EventProcessHistoryRepository.PrepareForStore( this, eventRegistration );");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");


            // Closes the class and then the namespace, lowering the tab level before each brace so
            // it lines up with its opening line.
            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            codeContext.DecreaseTab();
            writer.WriteLine("".PadLeft(codeContext.CurrentIndentationAmount) + "}");

            return writer.ToString();
        }
    }
}
