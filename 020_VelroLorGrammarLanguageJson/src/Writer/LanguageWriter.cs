/*
 * Writes a language body's assignments as one flat JSON object to a locale file. The object is
 * opened with a brace, each assignment is rendered at one extra tab level, and the object is
 * closed. Preview bodies are written under the Library project and all others under the Web
 * project.
 */
using System.IO;
using VelroLor.Grammar.Common.Utility;
using VelroLor.Grammar.Language.Node;

namespace VelroLor.Grammar.Language.Json.Writer
{
    internal class LanguageWriter
    {
        public static void OutputLanguage(SourceCodeContext sourceCodeContext, LanguageBodyNode languageBodyNode, string fileName)
        {
            var output = new StringWriter();
            // IncreaseTab and DecreaseTab act on the object returned by CreateCopy, not on the
            // caller's sourceCodeContext.
            var context = sourceCodeContext.CreateCopy();

            output.WriteLine("{");
            context.IncreaseTab();

            var assignmentCount = 0;
            foreach (var child in languageBodyNode.KeyValuesBlockNode.VariableAssignmentsNode.VariableAssignmentNodes)
            {
                assignmentCount++;

                output.Write(child.GenerateSource(context));

                // A comma follows every entry except the last. With three assignments, entries 1
                // and 2 get commas and entry 3 does not. An empty list produces just the two brace
                // lines.
                if (assignmentCount != languageBodyNode.KeyValuesBlockNode.VariableAssignmentsNode.VariableAssignmentNodes.Count)
                    output.Write(",");
                output.WriteLine();
            }

            context.DecreaseTab();
            output.WriteLine("}");

            // Determine whether to output to the locales folder for the library or web project.
            if (languageBodyNode.IsPreview)
            {
                // The path is built as
                // OutputPath\Library\wwwroot\Content\locales\{Locale}\{fileName}.json, using
                // backslash separators.
                FileWriter.Write($"{context.OutputPath}\\Library\\wwwroot\\Content\\locales\\{languageBodyNode.Locale}\\{fileName}.json", output.ToString());
                return;
            }

            FileWriter.Write($"{context.OutputPath}\\Web\\wwwroot\\Content\\locales\\{languageBodyNode.Locale}\\{fileName}.json", output.ToString());
        }
    }
}
