/*
 * Builds the C# source text of an ErrorDisplay class for the target project and writes it to
 * Web\Utility\ErrorDisplay.cs under the context's output path. OutputClass forms the path, calls
 * GenerateSource for the text, and passes both to FileWriter.Write. GenerateSource emits one line
 * at a time into a StringWriter. It prefixes each line with CurrentIndentationAmount spaces taken
 * from the object returned by CreateCopy, and it raises or lowers that amount around every emitted
 * brace. The emitted class has four properties, two constructors, a static check of the custom
 * errors setting, and a recursive walk over an exception's inner exceptions.
 */
using System;
using System.Collections.Generic;

using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    /// <summary>
    /// Stateless generator. Both members are static and share nothing but the context passed in, so
    /// calls for different projects do not affect one another.
    /// </summary>
    public class ErrorDisplayWriter {
        /// <summary>
        /// Entry point for producing the file. For example, an OutputPath of "out" yields the
        /// target "out\Web\Utility\ErrorDisplay.cs", because the segments are joined with literal
        /// backslashes rather than a path-combining call.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            var targetPath = $"{sourceCodeContext.OutputPath}\\Web\\Utility\\ErrorDisplay.cs";
            // The whole class text is built in memory first, so FileWriter.Write receives one
            // complete string.
            var source = GenerateSource( sourceCodeContext );
            FileWriter.Write( targetPath, source );
        }

        /// <summary>
        /// Every emitted line is written as "".PadLeft(n) plus text, which gives n leading spaces;
        /// at an indentation amount of 8 that is eight spaces. The fifteen IncreaseTab calls are
        /// matched by fifteen DecreaseTab calls, so indentation ends where it started. Any new
        /// block must keep that pairing, or every following line shifts.
        /// </summary>
        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            var sourceWriter = new System.IO.StringWriter();
            // The indentation changes below are made on the object CreateCopy returns, not on the
            // sourceCodeContext argument itself.
            var newSourceCodeContext = sourceCodeContext.CreateCopy();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "using System;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "using System.Collections.Generic;" );
            sourceWriter.WriteLine();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Configuration;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "using VelroLor.Core.Utility;" );
            sourceWriter.WriteLine();
            // This is the only line that uses the format overload. "{0}" becomes the project name
            // and "{{" becomes a single literal brace. The other lines containing braces use the
            // single-argument WriteLine, which writes braces as they are, so adding an argument to
            // any of them would require doubling their braces.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "namespace {0}.View.Utility {{", newSourceCodeContext.Project.ProjectName );

            // One level in, for members of the emitted namespace. The class summary and
            // declaration that follow sit at this depth.
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Error to be serialized for the user interface" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public class ErrorDisplay {" );

            // A second level, for members of the emitted class.
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Type of exception" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public string ExceptionType { get; set; }" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Location of login screen" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // In the emitted code this property is not a constructor parameter; both constructors
            // fill it from the "TimeoutRedirect" application setting.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public string TimeoutRedirect { get; set; }" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Determines if the previous page should be loaded. (Yes/No)" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public string LoadPreviousPage { get; set; }" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// List of error details" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // In the emitted class this list is assigned in the first constructor every time, but
            // in the second constructor only when ShowErrorDetail returns true.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public List<ErrorDisplayDetail> ErrorDisplayDetails { get; set; }" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Constructor" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted constructor without an exception ignores the detail setting and always
            // installs a single fixed message as the only detail entry.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public ErrorDisplay( string exceptionType, string loadPreviousPage ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "TimeoutRedirect = AppSettings.Instance.GetSettingString( \"TimeoutRedirect\" );" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ExceptionType = exceptionType;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "LoadPreviousPage = loadPreviousPage;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ErrorDisplayDetails = new List<ErrorDisplayDetail> {" );
            // Extra level so the list element is indented inside the collection initializer. It is
            // undone before the closing "};".
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "new ErrorDisplayDetail( \"An error occurred while collecting information about a different error.\" )" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "};" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Constructor" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted constructor that takes an exception copies the same two strings and the
            // setting as the first. It then expands the exception into details only when
            // ShowErrorDetail allows it.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public ErrorDisplay( string exceptionType, string loadPreviousPage, Exception exception ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "TimeoutRedirect = AppSettings.Instance.GetSettingString( \"TimeoutRedirect\" );" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ExceptionType = exceptionType;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "LoadPreviousPage = loadPreviousPage;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( ShowErrorDetail() ) {" );
            newSourceCodeContext.IncreaseTab();
            // The list must exist before ProcessExcetion runs, because that method only appends to
            // ErrorDisplayDetails and never creates it.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ErrorDisplayDetails = new List<ErrorDisplayDetail>();" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ProcessExcetion( exception );" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Show Error Detail based on CustomErrors Configuration" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted check starts at true and can only be turned off. For example, "On" (in
            // any case) gives false; "RemoteOnly" gives true for a loopback caller and false
            // otherwise; "Off" or any other value gives true.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "public static bool ShowErrorDetail() {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var showErrrors = true;" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var customErrorsConfiguration = WebConfiguration.Instance.GetCustomErrors();" );
            // OrdinalIgnoreCase makes "on", "ON" and "On" match alike.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( customErrorsConfiguration.Equals( \"On\", StringComparison.OrdinalIgnoreCase ) ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "showErrrors = false;" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( customErrorsConfiguration.Equals( \"RemoteOnly\", StringComparison.OrdinalIgnoreCase ) ) {" );
            newSourceCodeContext.IncreaseTab();
            // In the emitted code, the caller's address is read from the current HTTP connection
            // through ContextHelper. This is reached only for the "RemoteOnly" setting.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "var remoteIpAddress = ContextHelper.HttpContext.Connection.RemoteIpAddress;" );
            // A missing remote address is treated like a non-loopback one, so details are hidden
            // when the caller cannot be identified.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( remoteIpAddress == null || !System.Net.IPAddress.IsLoopback( remoteIpAddress ) ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "showErrrors = false;" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            sourceWriter.WriteLine();
            // A blank line separates the checks from the return inside the emitted method.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "return showErrrors;" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            sourceWriter.WriteLine();

            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// <summary>" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// Populate the error display from an exception" );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "///  " );
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "/// </summary>" );
            // The emitted method recurses before it adds, so details come out innermost first. For
            // example, A wrapping B wrapping C gives C, B, A. When an inner exception is an
            // AggregateException, each of its InnerExceptions is processed in turn, and the
            // aggregate itself is never added. For example, E wrapping Aggregate{X, Y} gives X, Y,
            // E.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "private void ProcessExcetion( Exception exception ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( exception.InnerException != null ) {" );
            newSourceCodeContext.IncreaseTab();
            // Only an aggregate reached as an InnerException has its whole InnerExceptions list
            // expanded. An aggregate passed in at the top is followed through its single
            // InnerException property instead.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "if ( exception.InnerException is AggregateException aggregateException ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "foreach ( var innerException in aggregateException.InnerExceptions ) {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ProcessExcetion( innerException );" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // A non-aggregate inner exception continues the chain one step deeper.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "else {" );
            newSourceCodeContext.IncreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ProcessExcetion( exception.InnerException );" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // Added after the recursion, so each exception follows all of its inner exceptions in
            // the list.
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "ErrorDisplayDetails.Add( new ErrorDisplayDetail( exception ) );" );
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Back to the first level to close the emitted class body.
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );

            // Back to the starting level to close the emitted namespace, which completes the text.
            newSourceCodeContext.DecreaseTab();
            sourceWriter.WriteLine( "".PadLeft( newSourceCodeContext.CurrentIndentationAmount ) + "}" );
            // The returned string holds every emitted line, each ended by the StringWriter's
            // newline.
            return sourceWriter.ToString();
        }
    }
}
