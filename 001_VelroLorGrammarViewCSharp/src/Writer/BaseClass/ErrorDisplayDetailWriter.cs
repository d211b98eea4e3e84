/*
 * Generates the C# source of an ErrorDisplayDetail class for a target project and writes it to
 * disk. OutputClass builds the destination path from the context's OutputPath, asks GenerateSource
 * for the text, and passes both to FileWriter. GenerateSource indents each emitted line by the
 * context's current indentation amount, raising it after each opening brace and lowering it before
 * each closing one. The emitted class has five string properties and two constructors: one sets
 * only Message, the other fills every property from an exception.
 */
namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass
{
    using VelroLor.Grammar.Common.CodeContext;
    using VelroLor.Grammar.Common.Utility;
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Stateless generator: all members are static, so each call depends only on the
    /// SourceCodeContext it is given.
    /// </summary>
    public class ErrorDisplayDetailWriter
    {
        /// <summary>
        /// Entry point: generates the source, then writes it under the Web\Utility folder beneath
        /// the context's OutputPath.
        /// </summary>
        public static void OutputClass(SourceCodeContext sourceCodeContext)
        {
            // The backslashes are literal characters in this verbatim interpolated string, so the
            // separator is always a backslash; for OutputPath "gen" the result is
            // gen\Web\Utility\ErrorDisplayDetail.cs.
            string filename = $@"{sourceCodeContext.OutputPath}\Web\Utility\ErrorDisplayDetail.cs";
            string source = GenerateSource(sourceCodeContext);
            FileWriter.Write(filename, source);
        }

        /// <summary>
        /// Builds the whole file in memory and returns it as one string; it does no file I/O
        /// itself.
        /// </summary>
        private static string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            StringWriter writer = new StringWriter();
            // All IncreaseTab and DecreaseTab calls below act on the object returned by
            // CreateCopy, not on the argument passed in.
            SourceCodeContext context = sourceCodeContext.CreateCopy();
            // PadLeft on an empty string yields exactly CurrentIndentationAmount spaces; a
            // negative amount would make PadLeft throw ArgumentOutOfRangeException.
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "using System;");
            writer.WriteLine();
            // In this format string, {0} takes the project name and {{ emits one literal brace;
            // for ProjectName "Shop" the line reads "namespace Shop.View.Utility {".
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "namespace {0}.View.Utility {{", context.Project.ProjectName);
            // There are four IncreaseTab calls and four matching DecreaseTab calls (namespace,
            // class, and each constructor body), so the indentation ends where it started; adding
            // a block needs both calls, or later lines shift.
            context.IncreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Error Details to be serialized for the user interface");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public class ErrorDisplayDetail {");
            context.IncreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Error source");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Source { get; set; }");
            writer.WriteLine();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Error stack trace");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string StackTrace { get; set; }");
            writer.WriteLine();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Error message");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Message { get; set; }");
            writer.WriteLine();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Full name of error");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string FullName { get; set; }");
            writer.WriteLine();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Name of error");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public string Name { get; set; }");
            writer.WriteLine();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Contructor");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            // This constructor assigns only Message; Source, StackTrace, FullName and Name stay
            // null.
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public ErrorDisplayDetail( string message ) {");
            context.IncreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Message = message;");
            // Lowers the indentation before the closing brace so the brace lines up with the
            // constructor signature.
            context.DecreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            writer.WriteLine();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// <summary>");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// Contructor");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "///  ");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "/// </summary>");
            // The emitted body reads members of exception without a null check, so callers of the
            // generated constructor must pass a non-null exception.
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "public ErrorDisplayDetail( Exception exception ) {");
            context.IncreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Source = exception.Source;");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "StackTrace = exception.StackTrace;");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Message = exception.Message;");
            // FullName keeps the namespace and Name drops it; for an InvalidOperationException
            // they are "System.InvalidOperationException" and "InvalidOperationException".
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "FullName = exception.GetType().FullName;");
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "Name = exception.GetType().Name;");
            context.DecreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            // Closes the class body; the next DecreaseTab and brace close the namespace, and
            // together they return the indentation to its starting amount.
            context.DecreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            context.DecreaseTab();
            writer.WriteLine("".PadLeft(context.CurrentIndentationAmount) + "}");
            // Returns everything written above as one string, with each line ended by the
            // StringWriter's newline.
            return writer.ToString();
        }
    }
}
