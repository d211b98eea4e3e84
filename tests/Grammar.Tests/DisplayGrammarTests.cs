/*
 * Runs the display grammar end to end through the build harness. IL text is written to the
 * library's input folder and parsed, and then the HTML page or the reported error is checked.
 * OrderPage follows the display writer's layout, with CRLF line ends and four-space indents.
 */
using VelroLor.Grammar.Display.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class DisplayGrammarTests
    {
        // As ViewDisplayILTextWriter writes a view's display.
        private const string OrderPage =
            "Display Acme.OrderPage\r\n\r\n" +
            "    StartDisplay = \"Yes\"\r\n" +
            "    Modal = \"No\"\r\n" +
            "    ModalSize = \"Medium\"\r\n" +
            "    ViewSize = \"Large\"\r\n" +
            "    PathPrefix = \"../\"\r\n" +
            "    DefaultLocale = \"en-US\"\r\n" +
            "    DefaultTheme = \"blue\"\r\n" +
            "    DefaultSpinner = \"spin\"\r\n" +
            "    Preview = \"No\"\r\n\r\n" +
            "    Styles {\r\n" +
            "        Style {\r\n            Group = \"acme\"\r\n            Name = \"site\"\r\n        }\r\n" +
            "    }\r\n\r\n" +
            "    Scripts {\r\n" +
            "        Script {\r\n            Group = \"acme\"\r\n            Name = \"orders\"\r\n        }\r\n" +
            "    }\r\n" +
            "EndDisplay";

        /// <summary>
        /// Each call uses a new gateway, and the harness is registered as the logger only for the
        /// duration of Parse.
        /// </summary>
        private static bool Run(GrammarBuildHarness harness) => harness.Parse(new DisplayParserGateway());

        [Fact]
        public void DisplayBecomesAnHtmlPage()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // The file name follows the build's naming for display IL. The expected paths
                // below come from the group and display name in the header line.
                harness.WriteIl("OrderPage_11.dil", OrderPage);

                Assert.True(Run(harness));
                Assert.Empty(harness.Errors);
                var html = harness.Output("/Web/wwwroot/Content/Acme/OrderPage.html");
                // data-viewname joins group and name without the dot, and StartDisplay "Yes"
                // becomes data-defaultpage="true". The theme and spinner attributes copy
                // DefaultTheme and DefaultSpinner.
                Assert.Contains("<body data-viewname=\"AcmeOrderPage\" data-defaultpage=\"true\" data-theme=\"blue\" data-spinner=\"spin\"", html);
                // The stylesheet link combines PathPrefix, the style group, DefaultTheme and the
                // style name; the script tag below uses the same prefix and group.
                Assert.Contains("<link href=\"../thirdParty/acme/skins/blue/styles/site.css\" media=\"screen\"", html);
                Assert.Contains("<script src=\"../thirdParty/acme/scripts/orders.js\" type=\"text/javascript\"></script>", html);
            }
        }

        [Fact]
        public void UnknownDisplayPropertyIsReportedAndNothingIsWritten()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // Renaming ViewSize to Colour introduces one unknown property. The test expects a
                // false result, exactly one error naming it, and no HTML file anywhere under the
                // harness root, so a failed parse writes nothing.
                harness.WriteIl("OrderPage_11.dil", OrderPage.Replace("ViewSize", "Colour"));

                Assert.False(Run(harness));
                Assert.Contains("Unknown property: Colour", Assert.Single(harness.Errors).Message);
                Assert.DoesNotContain(System.IO.Directory.GetFiles(harness.Root, "*", System.IO.SearchOption.AllDirectories), f => f.EndsWith(".html"));
            }
        }
    }
}
