/*
 * Turns one parsed display definition into a complete HTML page and writes it to disk.
 * OutputDisplay first copies the body node's path prefix, locale and themes onto the shared
 * SourceCodeContext, then builds the head and body text and picks the output file. The section
 * builders each work on a CreateCopy of that context, so their indentation changes stay local.
 * Script blocks are split between head and body by the "Styles/" group prefix. In debug builds the
 * generated page scripts are written out line by line; otherwise one prebuilt script line is
 * written per case.
 */
using VelroLor.Grammar.Common.Extensions;
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Display.Node;

namespace VelroLor.Grammar.Display.Html.Writer
{
    /// <summary>
    /// Stateless helper: every member is static, and all per-page state travels in the
    /// SourceCodeContext argument.
    /// </summary>
    internal class DisplayWriter
    {
        /// <summary>
        /// Builds the whole page in memory and writes it with a single FileWriter.Write call, so
        /// the page text is complete before the file write begins.
        /// </summary>
        public static void OutputDisplay(SourceCodeContext sourceCodeContext, DisplayDefinitionNode displayDefinitionNode)
        {
            StringWriter stringWriter = new StringWriter();
            // These four context values must be assigned before the head and body are generated.
            // The section builders read PathPrefix, DefaultTheme, PrintTheme and DefaultLocale
            // from copies of this context.
            sourceCodeContext.PathPrefix = displayDefinitionNode.DisplayBodyNode.PathPrefix;
            sourceCodeContext.DefaultLocale = displayDefinitionNode.DisplayBodyNode.DefaultLocale;
            sourceCodeContext.DefaultTheme = displayDefinitionNode.DisplayBodyNode.DefaultTheme;
            sourceCodeContext.PrintTheme = displayDefinitionNode.DisplayBodyNode.PrintTheme;
            stringWriter.WriteLine("<!DOCTYPE html>");
            // The same locale fills both the lang and xml:lang attributes through the repeated {0}
            // placeholder.
            stringWriter.WriteLine("<html lang=\"{0}\" xml:lang=\"{0}\">", sourceCodeContext.DefaultLocale);
            // The head and body builders take their starting indentation from the context at this
            // point, so this raised level sets how far <head> and <body> are indented.
            sourceCodeContext.IncreaseTab();
            stringWriter.Write(OutputHeadSection(sourceCodeContext, displayDefinitionNode.DisplayBodyNode, sourceCodeContext.Build.DebugBuild));
            stringWriter.Write(OutputBodySection(sourceCodeContext, displayDefinitionNode.DisplayBodyNode, sourceCodeContext.Build.DebugBuild, displayDefinitionNode.QualifiedNameNode.Name, displayDefinitionNode.QualifiedNameNode.OwnerName));
            sourceCodeContext.IncreaseTab();
            stringWriter.WriteLine("</html>");
            // Preview displays go under the "Library" folder and all others under "Web". Only that
            // folder segment of the path differs.
            if (displayDefinitionNode.DisplayBodyNode.IsPreview)
            {
                FileWriter.Write(GenerateOutputPath(sourceCodeContext, "Library", displayDefinitionNode.QualifiedNameNode.OwnerName, displayDefinitionNode.QualifiedNameNode.Name), stringWriter.ToString());
            }
            else
            {
                FileWriter.Write(GenerateOutputPath(sourceCodeContext, "Web", displayDefinitionNode.QualifiedNameNode.OwnerName, displayDefinitionNode.QualifiedNameNode.Name), stringWriter.ToString());
            }
        }

        /// <summary>
        /// Returns the &lt;head&gt; element as text. It holds the fixed meta and title tags, the
        /// themed favicon, the style output, the "Styles/" script blocks and, for ordinary pages,
        /// the theme script.
        /// </summary>
        private static string OutputHeadSection(SourceCodeContext sourceCodeContext, DisplayBodyNode displayBodyNode, bool isInDebugMode)
        {
            StringWriter stringWriter = new StringWriter();
            // Working on a copy means the IncreaseTab and DecreaseTab below do not shift the
            // caller's indentation.
            SourceCodeContext source = sourceCodeContext.CreateCopy();
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<head>");
            source.IncreaseTab();
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<meta content=\"text/html; charset=utf-8\" http-equiv=\"Content-Type\" />");
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
            // The title starts as a fixed placeholder.
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<title>Loading...</title>");
            // The favicon URL is built from the prefix, the project group and the default theme.
            // With prefix "/app/", group "Grp" and theme "Blue" it becomes
            // "/app/thirdParty/Grp/skins/Blue/images/FavIcon.ico". The theme script relies on this
            // "thirdParty" and "skins/<theme>" layout.
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<link rel=\"icon\" type=\"image/x-icon\" href=\"{0}thirdParty/{1}/skins/{2}/images/FavIcon.ico\" />", source.PathPrefix, sourceCodeContext.Project.GroupName, source.DefaultTheme);
            foreach (StyleBlockNode styleBlockNode in displayBodyNode.StylesBlockNode.StylesBodyNode.StyleBlockNodes)
            {
                stringWriter.Write(styleBlockNode.GenerateSource(source));
            }
            foreach (ScriptBlockNode scriptBlockNode in displayBodyNode.ScriptsBlockNode.ScriptsBodyNode.ScriptBlockNodes)
            {
                // This check is case-sensitive, and the body uses its negation. Each script block
                // is therefore written exactly once: in the head if its group starts with
                // "Styles/", otherwise in the body.
                if (scriptBlockNode.Group.StartsWith("Styles/"))
                {
                    stringWriter.Write(scriptBlockNode.GenerateStyleSource(source));
                }
            }
            // With a print theme set, the style blocks are walked a second time to emit their
            // print-theme markup after the regular styles.
            if (sourceCodeContext.PrintTheme.IsNotEmpty())
            {
                foreach (StyleBlockNode styleBlockNode in displayBodyNode.StylesBlockNode.StylesBodyNode.StyleBlockNodes)
                {
                    stringWriter.Write(styleBlockNode.GeneratePrintThemeHtml(source));
                }
            }
            // Preview and start displays get no theme-switching script. For all other pages it is
            // placed at the end of the head.
            if (!displayBodyNode.IsPreview && !displayBodyNode.IsStartDisplay)
            {
                stringWriter.Write(OutputAppyThemeSection(sourceCodeContext, isInDebugMode));
            }
            source.DecreaseTab();
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "</head>");
            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns a &lt;script&gt; element that re-themes the page from the session's stored theme
        /// once the DOM is ready. The debug build writes readable code; other builds write a single
        /// prebuilt line.
        /// </summary>
        private static string OutputAppyThemeSection(SourceCodeContext sourceCodeContext, bool isInDebugMode)
        {
            StringWriter stringWriter = new StringWriter();
            SourceCodeContext source = sourceCodeContext.CreateCopy();
            // Raised one level so the <script> tag nests inside <head>.
            source.IncreaseTab();
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<script type=\"text/javascript\">");
            if (isInDebugMode)
            {
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "document.addEventListener('DOMContentLoaded',");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "function () {");
                source.IncreaseTab();
                // The body is hidden before anything else, even when the function returns early
                // with no stored theme. For non-start pages, the load handler from
                // OutputJavaScriptSection is what shows it again.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "document.body.style.display = 'none';");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "var theme = sessionStorage.getItem('CurrentTheme');");
                // sessionStorage holds only strings, so a stored null can come back as the text
                // 'null'. Both forms mean no theme was chosen.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "if (theme == null || theme == 'null') {");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "return;");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "document.body.setAttribute('data-theme', theme);");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "var linkList, length, themeLowerCase = theme.toLowerCase();");
                // Collects stylesheet links that are not print-only, plus icon links. Print styles
                // keep their own theme.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "linkList = [].slice.call(document.querySelectorAll('link[rel=\"stylesheet\"]:not([media=\"print\"]), link[rel=\"icon\"]'), 0);");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "length = linkList.length;");
                // This check uses only the first link: if its href already contains "thirdParty"
                // and the lowercased theme after the first character, the page is treated as
                // already themed and nothing is rewritten.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "if (length > 0 && linkList[0].href.indexOf('thirdParty') != -1 && linkList[0].href.indexOf(themeLowerCase) > 0) {");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "return;");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                // data-group is written on <body> by OutputBodySection from the project group
                // name. Only links whose href contains it are rewritten.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "var linkItem, href, index = 0, groupName = document.body.getAttribute('data-group');");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "var newHref, hrefArray, arrayIndex, arrayCount;");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "for ( ; index < length; index++) {");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "linkItem = linkList[index];");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "href =  linkItem.getAttribute('href');");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "if (href.indexOf(groupName) != -1) {");
                source.IncreaseTab();
                // Rewrites the href segment by segment. Empty segments are dropped and every kept
                // segment gets a leading '/'. For example, "/app/thirdParty/Grp/skins/Blue/x.css"
                // with theme "Dark" becomes "/app/thirdParty/Grp/skins/dark/x.css".
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "newHref = '', hrefArray = href.split('/'), arrayIndex = 0, arrayCount = hrefArray.length;");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "while (arrayIndex < arrayCount) {");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "if (hrefArray[arrayIndex] == 'skins') {");
                source.IncreaseTab();
                // The segment after "skins" is the theme folder and is replaced with the
                // lowercased theme name.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "hrefArray[(arrayIndex + 1)] = themeLowerCase;");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "if (hrefArray[arrayIndex].length > 0) {");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "newHref += '/' + hrefArray[arrayIndex];");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "arrayIndex++;");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "linkItem.setAttribute('href', newHref);");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}, false");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + ");");
            }
            else
            {
                source.IncreaseTab();
                // Written as one fixed literal. The C# string doubles its backslashes and escapes
                // its quotes, so any edit must keep that escaping for the emitted JavaScript to
                // stay intact.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "eval(function(p,a,c,k,e,d){e=function(c){return(c<a?'':e(parseInt(c/a)))+((c=c%a)>35?String.fromCharCode(c+29):c.toString(36))};if(!''.replace(/^/,String)){while(c--){d[e(c)]=k[c]||e(c)}k=[function(e){return d[e]}];e=function(){return'\\\\w+'};c=1};while(c--){if(k[c]){p=p.replace(new RegExp('\\\\b'+e(c)+'\\\\b','g'),k[c])}}return p}('8.r(\\'q\\',A(){8.f.B.x=\\'y\\';b 7=z.v(\\'u\\');9(7==\\'m\\'||7==m){i}8.f.l(\\'n-7\\',7);b 6,4,g=7.t();6=[].s.w(8.I(\\'k[j=\"K\"]:L([M=\"C\"]), k[j=\"N\"]\\'),0);4=6.4;9(4>0&&6[0].3.e(\\'J\\')!=-1&&6[0].3.e(g)>0){i}b d,3,a=0,o=8.f.p(\\'n-D\\');b c,5,2,h;F(;a<4;a++){d=6[a];3=d.p(\\'3\\');9(3.e(o)!=-1){c=\\'\\',5=3.H(\\'/\\'),2=0,h=5.4;O(2<h){9(5[2]==\\'G\\'){5[(2+1)]=g}9(5[2].4>0){c+=\\'/\\'+5[2]}2++}d.l(\\'3\\',c)}}},E);',51,51,'||arrayIndex|href|length|hrefArray|linkList|theme|document|if|index|var|newHref|linkItem|indexOf|body|themeLowerCase|arrayCount|return|rel|link|setAttribute|null|data|groupName|getAttribute|DOMContentLoaded|addEventListener|slice|toLowerCase|CurrentTheme|getItem|call|display|none|sessionStorage|function|style|print|group|false|for|skins|split|querySelectorAll|thirdParty|stylesheet|not|media|icon|while'.split('|'),0,{}))");
            }
            source.DecreaseTab();
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "</script>");
            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns the &lt;body&gt; element as text. It carries data-* attributes that the emitted
        /// scripts read, the non-"Styles/" script blocks and, unless previewing, the page setup
        /// script.
        /// </summary>
        private static string OutputBodySection(SourceCodeContext sourceCodeContext, DisplayBodyNode displayBodyNode, bool isInDebugMode, string displayName, string displayGroupName)
        {
            StringWriter stringWriter = new StringWriter();
            SourceCodeContext source = sourceCodeContext.CreateCopy();
            // The view name is the group and display name joined with no separator. Group "Admin"
            // and name "Users" give "AdminUsers"; with an empty group it is just "Users".
            string arg = displayName;
            if (!string.IsNullOrEmpty(displayGroupName))
            {
                arg = displayGroupName + arg;
            }
            if (displayBodyNode.IsModal)
            {
                string text = string.Empty;
                // The match is exact and case-sensitive. Only "Custom" adds the custom height and
                // width attributes; any other modal size leaves text empty, so {7} adds nothing.
                if ("Custom".Equals(displayBodyNode.ModalSize))
                {
                    text = " data-custommodalheight=\"" + displayBodyNode.ModalHeight + "\" data-custommodalwidth=\"" + displayBodyNode.ModalWidth + "\"";
                }
                // With a view size, a lowercased class "aldenor-screen-size-<size>" is added. All four
                // body variants must keep the same data-* attributes, because the emitted scripts
                // read data-viewname, data-defaultpage and data-group.
                if (displayBodyNode.ViewSize.IsNotEmpty())
                {
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<body data-viewname=\"{0}\" data-defaultpage=\"{1}\" data-theme=\"{2}\" data-spinner=\"{3}\" data-group=\"{4}\" data-project=\"{5}\" data-modalsize=\"{6}\"{7} class=\"aldenor-screen-size-{8}\">", new object[]
                    {
                        arg,
                        displayBodyNode.IsStartDisplay.ToString().ToLower(),
                        sourceCodeContext.DefaultTheme,
                        displayBodyNode.DefaultSpinner,
                        sourceCodeContext.Project.GroupName,
                        sourceCodeContext.Project.ProjectName,
                        displayBodyNode.ModalSize,
                        text,
                        displayBodyNode.ViewSize.ToLower()
                    });
                }
                else
                {
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<body data-viewname=\"{0}\" data-defaultpage=\"{1}\" data-theme=\"{2}\" data-spinner=\"{3}\" data-group=\"{4}\" data-project=\"{5}\" data-modalsize=\"{6}\"{7}>", new object[]
                    {
                        arg,
                        displayBodyNode.IsStartDisplay.ToString().ToLower(),
                        sourceCodeContext.DefaultTheme,
                        displayBodyNode.DefaultSpinner,
                        sourceCodeContext.Project.GroupName,
                        sourceCodeContext.Project.ProjectName,
                        displayBodyNode.ModalSize,
                        text
                    });
                }
            }
            else if (displayBodyNode.ViewSize.IsNotEmpty())
            {
                // Non-modal pages take the same attributes minus data-modalsize and the custom
                // size text.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<body data-viewname=\"{0}\" data-defaultpage=\"{1}\" data-theme=\"{2}\" data-spinner=\"{3}\" data-group=\"{4}\" data-project=\"{5}\" class=\"aldenor-screen-size-{6}\">", new object[]
                {
                    arg,
                    displayBodyNode.IsStartDisplay.ToString().ToLower(),
                    sourceCodeContext.DefaultTheme,
                    displayBodyNode.DefaultSpinner,
                    sourceCodeContext.Project.GroupName,
                    sourceCodeContext.Project.ProjectName,
                    displayBodyNode.ViewSize.ToLower()
                });
            }
            else
            {
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<body data-viewname=\"{0}\" data-defaultpage=\"{1}\" data-theme=\"{2}\" data-spinner=\"{3}\" data-group=\"{4}\" data-project=\"{5}\">", new object[]
                {
                    arg,
                    displayBodyNode.IsStartDisplay.ToString().ToLower(),
                    sourceCodeContext.DefaultTheme,
                    displayBodyNode.DefaultSpinner,
                    sourceCodeContext.Project.GroupName,
                    sourceCodeContext.Project.ProjectName
                });
            }
            // Raised once so the script blocks and the setup script nest inside <body>.
            source.IncreaseTab();
            foreach (ScriptBlockNode scriptBlockNode in displayBodyNode.ScriptsBlockNode.ScriptsBodyNode.ScriptBlockNodes)
            {
                if (!scriptBlockNode.Group.StartsWith("Styles/"))
                {
                    stringWriter.Write(scriptBlockNode.GenerateSource(source));
                }
            }
            // Preview pages get the script blocks but no page setup script.
            if (!displayBodyNode.IsPreview)
            {
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "<script type=\"text/javascript\">");
                stringWriter.Write(OutputJavaScriptSection(source, displayBodyNode.IsStartDisplay, isInDebugMode));
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "</script>");
            }
            source.DecreaseTab();
            stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "</body>");
            return stringWriter.ToString();
        }

        /// <summary>
        /// Returns the statements inside the body's closing &lt;script&gt; element, one level
        /// deeper than the caller's indentation. Every page gets the DOMContentLoaded setup. Only
        /// non-start pages also get the load handler, whether written in debug form or as a
        /// prebuilt line.
        /// </summary>
        private static string OutputJavaScriptSection(SourceCodeContext sourceCodeContext, bool startDisplay, bool isInDebugMode)
        {
            StringWriter stringWriter = new StringWriter();
            SourceCodeContext source = sourceCodeContext.CreateCopy();
            source.IncreaseTab();
            if (isInDebugMode)
            {
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "document.addEventListener('DOMContentLoaded',");
                source.IncreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "function () {");
                source.IncreaseTab();
                // The handler removes itself through arguments.callee, so the emitted script must
                // not run in strict mode, where arguments.callee throws.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "document.removeEventListener('DOMContentLoaded', arguments.callee, false);");
                // Passes data-viewname and a boolean parsed from data-defaultpage to Page.Setup.
                // Both come from the <body> attributes written by OutputBodySection.
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "Page.Setup(document.body.getAttribute('data-viewname'), document.body.getAttribute('data-defaultpage') === 'true');");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}, false");
                source.DecreaseTab();
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + ");");
                // Start displays skip this handler. They also get no theme script, so nothing
                // hides their body in the first place.
                if (!startDisplay)
                {
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "window.addEventListener('load',");
                    source.IncreaseTab();
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "function () {");
                    source.IncreaseTab();
                    // Reverses the display = 'none' set by the theme script and then lets
                    // Page.SetPageHeight size the page after all resources have loaded.
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "document.body.style.display = 'block';");
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "Page.SetPageHeight();");
                    source.DecreaseTab();
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "}, false");
                    source.DecreaseTab();
                    stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + ");");
                }
            }
            else if (startDisplay)
            {
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "eval(function(p,a,c,k,e,d){e=function(c){return c.toString(36)};if(!''.replace(/^/,String)){while(c--){d[c.toString(a)]=k[c]||c.toString(a)}k=[function(e){return d[e]}];e=function(){return'\\\\w+'};c=1};while(c--){if(k[c]){p=p.replace(new RegExp('\\\\b'+e(c)+'\\\\b','g'),k[c])}}return p}('0.6(\\'2\\',8(){0.7(\\'2\\',9.f,1);e.d(0.3.4(\\'5-a\\'),0.3.4(\\'5-c\\')===\\'b\\')},1);',16,16,'document|false|DOMContentLoaded|body|getAttribute|data|addEventListener|removeEventListener|function|arguments|viewname|true|defaultpage|Setup|Page|callee'.split('|'),0,{}))");
            }
            else
            {
                stringWriter.WriteLine(string.Empty.PadLeft(source.CurrentIndentationAmount) + "eval(function(p,a,c,k,e,d){e=function(c){return c.toString(36)};if(!''.replace(/^/,String)){while(c--){d[c.toString(a)]=k[c]||c.toString(a)}k=[function(e){return d[e]}];e=function(){return'\\\\w+'};c=1};while(c--){if(k[c]){p=p.replace(new RegExp('\\\\b'+e(c)+'\\\\b','g'),k[c])}}return p}('0.7(\\'5\\',3(){0.d(\\'5\\',c.b,2);8.9(0.1.6(\\'4-a\\'),0.1.6(\\'4-k\\')===\\'j\\')},2);i.7(\\'h\\',3(){0.1.l.g=\\'f\\';8.e()},2);',22,22,'document|body|false|function|data|DOMContentLoaded|getAttribute|addEventListener|Page|Setup|viewname|callee|arguments|removeEventListener|SetPageHeight|block|display|load|window|true|defaultpage|style'.split('|'),0,{}))");
            }
            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds a backslash-separated file path under OutputPath. With OutputPath "C:\out",
        /// folder "Web", group "Admin" and name "Users" it gives
        /// "C:\out\Web\wwwroot\Content\Admin\Users.html". With no group, the group folder is left
        /// out.
        /// </summary>
        private static string GenerateOutputPath(SourceCodeContext sourceCodeContext, string folderName, string displayGroupName, string displayName)
        {
            // The copy is only read here, to take OutputPath.
            SourceCodeContext source = sourceCodeContext.CreateCopy();
            if (displayGroupName.IsNotEmpty())
            {
                return string.Format("{0}\\{1}\\wwwroot\\Content\\{2}\\{3}.html", source.OutputPath, folderName, displayGroupName, displayName);
            }
            return string.Format("{0}\\{1}\\wwwroot\\Content\\{2}.html", source.OutputPath, folderName, displayName);
        }
    }
}
