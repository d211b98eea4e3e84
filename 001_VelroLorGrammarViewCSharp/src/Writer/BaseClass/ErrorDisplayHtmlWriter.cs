/*
 * Generates, as text, the C# source of a static ErrorDisplayHtml.OutputHtml method and writes it
 * to a file under the context's output path. OutputClass builds the path, asks GenerateSource for
 * the text and hands both to FileWriter.Write. GenerateSource emits the generated code line by
 * line into a StringWriter and uses a copy of the context only to track how far each generated
 * line is indented. When the generated method runs, it builds an HTML error page from an
 * ErrorDisplay. The page has a heading, the first detail's full name and message, and a stack
 * trace block that lists every detail.
 */
using System.IO;
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Utility;

namespace VelroLor.Grammar.View.CSharp.Writer.BaseClass {
    /// <summary>
    /// Holds no state. Both members are static, and OutputClass is the only public one.
    /// </summary>
    public class ErrorDisplayHtmlWriter {
        /// <summary>
        /// Only the context's OutputPath, its Project.ProjectName and the copy's starting
        /// indentation feed into the path and the text it writes.
        /// </summary>
        public static void OutputClass( SourceCodeContext sourceCodeContext ) {
            // The separators are literal backslashes, so an OutputPath of "gen" yields
            // "gen\Web\Utility\ErrorDisplayHtml.cs".
            string finalClassPath = string.Format( "{0}\\Web\\Utility\\ErrorDisplayHtml.cs", sourceCodeContext.OutputPath );

            // The whole source is built in memory first, so FileWriter.Write receives the finished
            // text in a single call.
            string source = GenerateSource( sourceCodeContext );
            FileWriter.Write( finalClassPath, source );
        }

        private static string GenerateSource( SourceCodeContext sourceCodeContext ) {
            // programOutput collects the generated source. Each WriteLine call below adds one line
            // of the target file, prefixed with as many spaces as the copy's current indentation.
            var programOutput = new StringWriter();
            // Every IncreaseTab and DecreaseTab below is made on this copy, not on the context
            // passed in. There are eight of each, so the copy ends at the indentation it started
            // with.
            SourceCodeContext sourceCodeContextClone = sourceCodeContext.CreateCopy();

            // The generated file needs System.Linq because the generated method calls
            // FirstOrDefault and Any on ErrorDisplayDetails.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System.IO;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "using System.Linq;" );
            programOutput.WriteLine();
            // This is the only line that uses the format overload of WriteLine, so its brace must
            // be doubled as "{{" to come out as "{". Every other line passes one string, which
            // WriteLine writes as is, braces and "{0}" included. For example, a ProjectName of
            // "Shop" gives "namespace Shop.View.Utility {".
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "namespace {0}.View.Utility {{", sourceCodeContextClone.Project.ProjectName );
            // Each IncreaseTab follows a line that opens a brace in the generated code, and each
            // DecreaseTab comes just before the line that closes that brace. This keeps the
            // generated braces and their indentation in step.
            sourceCodeContextClone.IncreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public class ErrorDisplayHtml {" );
            sourceCodeContextClone.IncreaseTab();
            // The generated method is static, so callers need no instance of ErrorDisplayHtml to
            // get a page.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "public static string OutputHtml( ErrorDisplay errorDisplay ) {" );
            sourceCodeContextClone.IncreaseTab();
            // The generated method names its writer stringWritter, and every later generated line
            // uses that exact spelling. Renaming it means changing all of them together.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var stringWritter = new StringWriter();" );
            // Two indentation counters are in play. sourceCodeContextClone indents the generated C# source
            // at generation time. indentationAmount indents the HTML that the generated method
            // builds at run time, in steps of tabSize. For example, html sits at 0, head at 4 and
            // the CSS rules at 12. Every "+= tabSize" has a matching "-= tabSize" on each path, so
            // the count returns to 0 at </html>.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var indentationAmount = 0;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "const int tabSize = 4;" );
            programOutput.WriteLine();
            // From here each HTML line is a literal whose quotes are escaped twice: \\\" in this
            // file becomes \" in the generated source and " in the final HTML.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<html>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<head>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<meta content=\\\"text/html; charset=utf-8\\\" http-equiv=\\\"Content-Type\\\"/>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<meta http-equiv=\\\"X-UA-Compatible\\\" content=\\\"IE=edge\\\">\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<meta name=\\\"viewport\\\" content=\\\"width=device-width, initial-scale=1\\\">\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<title>Oops..</title>\" );" );
            // The rules for #ErrorDiv and #StackTraceDiv match the ids of the divs written further
            // down. The pre rule keeps the line breaks of the stack traces.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<style>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"html { background: #fff; font-family: 'Segoe UI', Arial, sans-serif; font-size: 14px; height: 100%; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"body { height: 100%; margin: auto; width: 100%; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"@media (min-width: 45em) { body { max-width: 100%} }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"h1 { color: #27a9e1; font-size: 30px; margin-top: 0; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"h3 { font-size: 15px; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"div{ padding-left: 20px; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"p { font-style: italic; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"p > span { font-style: normal; font-weight: 500; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"#ErrorDiv{ padding-top: 20px; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"#StackTraceDiv { background: rgba(240, 240, 220, .2); padding-left: 20px;}\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"pre { white-space: pre; }\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</style>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</head>\" );" );
            // The body tag is written at 4, the same level as </head>, with no increment in
            // between, since head and body are siblings under html.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<body style=\\\"cursor: default;\\\">\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            // The h1 sits at 12 inside ErrorDiv. From here, each branch of the generated if closes
            // ErrorDiv itself before the body closes.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<div id=\\\"ErrorDiv\\\">\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<h1>Oops..</h1>\" );" );
            // A null ErrorDisplayDetails gets only a fixed missing-page h3 at 12, then ErrorDiv
            // closes at 8, and no stack trace block is written.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( errorDisplay.ErrorDisplayDetails == null ) {" );
            sourceCodeContextClone.IncreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<h3 data-translate=\\\"MissingPage\\\">The page you are looking for could not be found.</h3>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</div>\" );" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "else {" );
            sourceCodeContextClone.IncreaseTab();
            // FirstOrDefault returns null for an empty list. A non-null but empty
            // ErrorDisplayDetails therefore leaves ErrorDiv holding only the h1, and Any below is
            // false too, so no trace block appears either.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "var firstErrorDisplayDetail = errorDisplay.ErrorDisplayDetails.FirstOrDefault();" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( firstErrorDisplayDetail != null ) {" );
            sourceCodeContextClone.IncreaseTab();
            // The "{0}" is not touched at generation time, because this WriteLine has a single
            // argument. It is filled at run time by the generated call, with the message passed
            // through WebUtility.HtmlEncode so characters such as < and & show as text.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<h3>{0}</h3>\", System.Net.WebUtility.HtmlEncode( firstErrorDisplayDetail.Message ) );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<p>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<span data-translate=\\\"ExceptionDetails\\\">Exception Details:</span>\" );" );
            // The h3 shows only the message, while this line under the span shows FullName and
            // message. A detail with FullName "System.IO.IOException" and message "Disk full"
            // gives "System.IO.IOException: Disk full" at indentation 16, between <p> and </p> at
            // 12.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"{0}: {1}\", System.Net.WebUtility.HtmlEncode( firstErrorDisplayDetail.FullName ), System.Net.WebUtility.HtmlEncode( firstErrorDisplayDetail.Message ) );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</p>\" );" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            // This decrement and the </div> after it sit outside the firstErrorDisplayDetail
            // check, so ErrorDiv closes at 8 whether or not a first detail exists.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</div>\" );" );
            // Any is reached only in the else branch, after the null check, so it never runs on a
            // null list. The trace block then covers every detail, including the first one already
            // shown in ErrorDiv.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "if ( errorDisplay.ErrorDisplayDetails.Any() ) {" );
            sourceCodeContextClone.IncreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<div id=\\\"StackTraceDiv\\\">\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<pre>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"<code class=\\\"modal-error-stacktrace\\\">\" );" );
            // After this increment indentationAmount is 20. The three decrements after the loop
            // bring it back to 16, 12 and 8 for </code>, </pre> and </div>.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount += tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "foreach ( var errorDisplayDetail in errorDisplay.ErrorDisplayDetails ) {" );
            sourceCodeContextClone.IncreaseTab();
            // The loop's lines carry no PadLeft, so the text inside pre starts at column 0
            // whatever indentationAmount is. Each detail gives a bold "[Name: Message]" line using
            // Name rather than FullName, then its encoded stack trace, then an empty line as a
            // separator.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"<strong>[{0}: {1}]</strong>\", System.Net.WebUtility.HtmlEncode( errorDisplayDetail.Name ), System.Net.WebUtility.HtmlEncode( errorDisplayDetail.Message ) );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( System.Net.WebUtility.HtmlEncode( errorDisplayDetail.StackTrace ) );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine();" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</code>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</pre>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</div>\" );" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            // Both branches leave indentationAmount at 8 here, so </body> lands at 4 and </html>
            // at 0.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</body>\" );" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "indentationAmount -= tabSize;" );
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "stringWritter.WriteLine( \"\".PadLeft( indentationAmount ) + \"</html>\" );" );
            programOutput.WriteLine();
            // The generated method returns the page as one string and has no other output.
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "return stringWritter.ToString();" );
            // These three DecreaseTab calls close the method, class and namespace in that order.
            // They match the three IncreaseTab calls made after those openings at the top.
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            sourceCodeContextClone.DecreaseTab();
            programOutput.WriteLine( "".PadLeft( sourceCodeContextClone.CurrentIndentationAmount ) + "}" );
            // The returned text is the complete generated file, from the using lines through the
            // namespace's closing brace. OutputClass writes it unchanged.
            return programOutput.ToString();
        }
    }
}
