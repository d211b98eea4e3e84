/*
 * Parses locale IL and checks where the JSON file of key values is written. A normal locale goes
 * to the web project and a preview locale to the library.
 */
using VelroLor.Grammar.Language.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class LanguageGrammarTests
    {
        // As LocaleCodeGenerator writes one locale of a library.
        private static string Locale(string preview) =>
            "Locale locale\r\n\r\n" +
            "Locale = \"fr-FR\"\r\n" +
            "Preview = \"" + preview + "\"\r\n\r\n" +
            "KeyValues {\r\n" +
            "    OrderTitle = \"Commandes\"\r\n" +
            "    SaveButton = \"Enregistrer\"\r\n" +
            "}\r\n" +
            "EndLocale";

        private static bool Run(GrammarBuildHarness harness) => harness.Parse(new LanguageParserGateway());

        [Fact]
        public void LocaleBecomesAJsonFileOfTheWebProject()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Acme_Sales_fr-FR.lil", Locale("No"));

                Assert.True(Run(harness));
                Assert.Empty(harness.Errors);
                // CRLF is turned into LF before comparing, so the check holds with either line
                // ending. Keys appear in IL order with a four-space indent.
                Assert.Equal("{\n    \"OrderTitle\": \"Commandes\",\n    \"SaveButton\": \"Enregistrer\"\n}\n",
                    harness.Output("/Web/wwwroot/Content/locales/fr-FR/locale.json").Replace("\r\n", "\n"));
            }
        }

        [Fact]
        public void PreviewLocaleGoesToTheLibraryInstead()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Acme_Sales_fr-FR.lil", Locale("Yes"));

                Assert.True(Run(harness));
                Assert.Contains("\"SaveButton\": \"Enregistrer\"", harness.Output("/Library/wwwroot/Content/locales/fr-FR/locale.json"));
                // With Preview "Yes", nothing at all may be written under a path containing "Web",
                // not just the locale file.
                Assert.DoesNotContain(System.IO.Directory.GetFiles(harness.Root, "*", System.IO.SearchOption.AllDirectories), f => f.Contains("Web"));
            }
        }
    }
}
