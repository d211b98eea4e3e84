/*
 * Parses view and view-element IL and checks the generated page, region, controller and element
 * classes. It also checks how element-level authorization checks are emitted and the web base
 * classes the gateway writes directly. Each test uses a new gateway and its own harness and finds
 * outputs by path suffix.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.View.Gateway;
using Xunit;

namespace Grammar.Tests
{
    // View and view-element parsers share one Irony parser, so their tests stay in one class.
    public class ViewGrammarTests
    {
        /// <summary>
        /// Takes the gateway as a parameter because this class exercises both the view and the
        /// view-element gateways.
        /// </summary>
        private static bool Run(IParserGateway gateway, GrammarBuildHarness harness) => harness.Parse(gateway);

        /// <summary>
        /// Builds one view with the annotation placed right after its id. Only Caption carries an
        /// element id; the ChangeType line produces the Heading member, which has none, and the
        /// security theory relies on that difference.
        /// </summary>
        private static string OrderPage(string annotation) =>
            "View Sales.View.OrderPage (Id=\"v11\")" + annotation + "\r\n" +
            "    ProcessMap OnSave To Sales.View.OrderPage.OnSave (Id=\"p1\")\r\n" +
            "    Title = \"Orders\"\r\n" +
            "    Header {\r\n    }\r\n" +
            "    Region {\r\n    }\r\n" +
            "    Content {\r\n" +
            "        ChangeType Label Notice Heading\r\n" +
            "        Label Caption (Id=\"e1\") {\r\n" +
            "            Text = \"Order\"\r\n" +
            "        }\r\n" +
            "    }\r\n" +
            "    Footer {\r\n    }\r\n" +
            "EndView";

        [Fact]
        public void ViewBecomesAPageClassAndController()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // An empty annotation is used and the harness does not enable element-level
                // security, so no authorization check may appear.
                harness.WriteIl("View_OrderPage_11.vil", OrderPage(""));

                Assert.True(Run(new ViewParserGateway(), harness));
                Assert.Empty(harness.Errors);
                var page = harness.Output("/View/Model/OrderPage/OrderPage.cs");
                // The page class derives from the core Page model, and Title is assigned in the
                // generated code.
                Assert.Contains("public class OrderPage : VelroLor.Core.View.Element.Model.Page {", page);
                Assert.Contains("Title = \"Orders\";", page);
                var regions = harness.Output("/View/Model/OrderPage/OrderPageView.cs");
                // Caption is internal while Heading is public new, so the ChangeType member hides
                // an inherited member of that name.
                Assert.Contains("internal Label Caption {", regions);
                Assert.Contains("public new Label Heading {", regions);
                Assert.DoesNotContain("UserHasViewElementAuthorization", regions);
                // ProcessMap OnSave produces a controller action returning JsonResult, placed in
                // the library's controller folder.
                Assert.Contains("public JsonResult OnSave(", harness.Output("/Web/Controllers/Sales/OrderPageController.cs"));
            }
        }

        [Fact]
        public void SameNamedGroupsInTwoBlocksKeepTheirOwnFiles()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // The same Details group with an inner Rows group is placed in both Header and
                // Content. The generated files and namespaces must therefore be kept apart per
                // block.
                const string group = "        Group<Label> Lines Details {\r\n            Group<Label> Rows Inner {\r\n            }\r\n        }\r\n";
                harness.WriteIl("View_OrderPage_11.vil", "View Sales.View.OrderPage (Id=\"v11\")\r\n    Title = \"Orders\"\r\n    Header {\r\n" + group +
                    "    }\r\n    Region {\r\n    }\r\n    Content {\r\n" + group + "    }\r\n    Footer {\r\n    }\r\nEndView");

                Assert.True(Run(new ViewParserGateway(), harness));
                // The suffixes include the block name, so each block's Details group must have its
                // own file and namespace segment.
                Assert.Contains("namespace Sales.View.OrderPage.Header.Details.Model {", harness.Output(".Header.DetailsView.cs"));
                Assert.Contains("namespace Sales.View.OrderPage.Content.Details.Model {", harness.Output(".Content.DetailsView.cs"));
                // The empty Inner group has no PopulateList, so its setter assigns an empty list.
                Assert.Contains("Rows = new List<dynamic>();", harness.Output(".OrderPage.HeaderView.cs"));
            }
        }

        [Theory]
        [InlineData("", true)]
        [InlineData(" (NoSecurity)", false)]
        public void ElementLevelSecurityGuardsEachIdentifiedElementUnlessTheViewOptsOut(string annotation, bool guarded)
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.Settings.IdentityToken.IsViewElementLevelSecurityEnabled = true;
                harness.WriteIl("View_OrderPage_11.vil", OrderPage(annotation));

                Assert.True(Run(new ViewParserGateway(), harness));
                var regions = harness.Output("/View/Model/OrderPage/OrderPageView.cs");
                // Only the identified Caption is checked; the renamed Heading has no id of its own.
                var check = "if( !securityGroups.Exists( securityGroup => securityGroup.UserHasViewElementAuthorization( \"V11\", \"E1\" ) ) ) {";
                Assert.Equal(guarded ? 1 : 0, regions.Split(new[] { "UserHasViewElementAuthorization" }, System.StringSplitOptions.None).Length - 1);
                // Guarded output must contain both the check, with ids upper-cased (v11 to V11, e1
                // to E1), and the removal of Caption. Unguarded output lacks at least one of them.
                Assert.Equal(guarded, regions.Contains(check) && regions.Contains("ViewElements.Remove( Caption );"));
            }
        }

        [Fact]
        public void ViewElementBecomesAnElementClass()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // An element model OrderCard based on Card, with one identified Label.
                harness.WriteIl("Element_OrderCard_12.veil",
                    "Element Sales.Element.OrderCard : Card\r\n" +
                    "    Label Caption (Id=\"e2\") {\r\n" +
                    "        Text = \"Order\"\r\n" +
                    "    }\r\n" +
                    "EndElement");

                Assert.True(Run(new ViewElementParserGateway(), harness));
                Assert.Empty(harness.Errors);
                var source = harness.Output("/View/Model/OrderCard/OrderCard.cs");
                // The element's namespace is the library and Element segments plus Model, without
                // the element name.
                Assert.Contains("namespace Sales.Element.Model {", source);
                Assert.Contains("public class OrderCard : Card {", source);
                // An element's members are expected as plain auto-properties.
                Assert.Contains("public Label Caption { get; set; }", source);
            }
        }

        [Fact]
        public void BaseClassesAreTheWebControllersAndHelpers()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // The base classes are written without parsing any IL.
                new ViewParserGateway().WriteBaseClasses(harness.Settings);

                Assert.Contains("public class BaseController : Controller {", harness.Output("/Web/Controllers/BaseController.cs"));
                Assert.Contains("public class FileController : BaseController {", harness.Output("/Web/Controllers/FileController.cs"));
                // The factory goes under the project's library folder, while the controllers go
                // under the web project.
                Assert.Contains("public class ViewElementFactory {", harness.Output("/Library/Shop/View/Factory/ViewElementFactory.cs"));
            }
        }

        [Fact]
        public void SingleSignOnBaseControllerReadsTheUserOfTheCoreHttpContext()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // With single sign-on on, BaseController is expected to take the user name from
                // HttpContext.User.Identity.
                harness.Settings.IdentityToken.IsSingleSignOnEnabled = true;
                new ViewParserGateway().WriteBaseClasses(harness.Settings);

                Assert.Contains("var identityName = HttpContext.User.Identity.Name;", harness.Output("/Web/Controllers/BaseController.cs"));
            }
        }
    }
}
