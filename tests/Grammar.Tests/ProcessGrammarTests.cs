/*
 * Drives the process grammar end to end: each test writes IL text into the harness's input folder
 * and parses it through a ProcessParserGateway or ViewProcessParserGateway, with the harness
 * registered as logger. It then looks for expected fragments in generated C# files, found by path
 * suffix. Run builds and flushes a new process gateway on each call. Tests that need the gateway
 * after parsing, as for WriteBaseClasses, build it themselves. Failure is read from Parse's return
 * value and from the errors the harness collected.
 */
using VelroLor.Grammar.Common.Interface;
using VelroLor.Grammar.Process.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class ProcessGrammarTests
    {
        /// <summary>
        /// Declares one Integer input, Quantity, and one Integer output, Total, so the body
        /// Outputs.Total = Inputs.Quantity type-checks.
        /// </summary>
        private const string Io = "ProcessInputs\n    Integer Quantity\nEndProcessInputs\nProcessOutputs\n    Integer Total\nEndProcessOutputs\n";

        /// <summary>
        /// Process("GetOrder") yields a process named Shop.Sales.GetOrder. The Shop.Sales prefix
        /// matches the harness's project and library names, which reappear in the namespaces and
        /// the Sales folders of the outputs checked below.
        /// </summary>
        private static string Process(string name) => $"Process Shop.Sales.{name}\n    Outputs.Total = Inputs.Quantity\nEndProcess\n" + Io;

        // As RenravelProject.ComputeCSharpLibraryCode and RenravelLibrary.GenerateLibraryCSharp run it.
        private static bool Run(IParserGateway gateway, GrammarBuildHarness harness) => harness.Parse(gateway);

        private static bool Run(GrammarBuildHarness harness)
        {
            // On every new process gateway in these tests, Flush comes before Parse; the
            // view-process gateway is parsed without it.
            var gateway = new ProcessParserGateway();
            gateway.Flush();
            return Run(gateway, harness);
        }

        [Fact]
        public void ProcessBecomesProcessClass()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Sales_CalculateTotal.pil", Process("CalculateTotal"));

                Assert.True(Run(harness));
                // Output needs exactly one file under the harness root ending with this suffix,
                // since it calls Single.
                var source = harness.Output("/Process/Sales/CalculateTotalProcess.cs");
                Assert.Contains("namespace Shop.Sales.Process {", source);
                Assert.Contains("public class CalculateTotalProcess : ShopProcess {", source);
                Assert.Contains("Outputs.Total = Inputs.Quantity;", source);
                // The Integer input is read from the input collection by its name through the
                // integer extractor.
                Assert.Contains("Inputs.Quantity = ExtractIntegerInput( processInputCollection, \"Quantity\" );", source);
            }
        }

        /// <summary>
        /// Each row pairs one statement with one fragment the generated class must contain. The
        /// Test.Add statement appears twice so its StringValue and Expression fragments are checked
        /// separately. For example, 1 DecimalDividedBy 2 must come out as 1.0M * 1 / 2, and a
        /// TextIsEqualTo filter on the joined Line group as the quoted text Line.Name = 'a.b'.
        /// </summary>
        [Theory]
        [InlineData("Outputs.Total = 1 DecimalDividedBy 2", "Outputs.Total = 1.0M * 1 / 2;")]
        [InlineData("Outputs.Total = Date.MinutesBetween( Inputs.Since, Inputs.Until )", "Outputs.Total = (int)( Inputs.Since - Inputs.Until ).TotalMinutes;")]
        [InlineData("Test.Add( \"x\", \"y\", Test.IsTrue( Check ) )", "StringValue = \"Test.IsTrue( Check )\",")]
        [InlineData("Test.Add( \"x\", \"y\", Test.IsTrue( Check ) )", "Expression = \"Test.IsTrue( Check )\",")]
        [InlineData("Test.Add( \"x\", \"y\", Text.NullableCaseInsensitiveEquals( Inputs.Since, \"a\" ) )", "string.Equals( Inputs.Since, \"a\", System.StringComparison.OrdinalIgnoreCase )")]
        [InlineData("Outputs.Total = ComplexQuery.LookupArray { DataGroup IsEqualTo \"Shop.Sales.Order\" JoinQuery { Join { DataGroup IsEqualTo \"Shop.Sales.Line\" Name TextIsEqualTo \"a.b\" } Columns { Name } } }", "\"Line.Name = 'a.b'\"")]
        [InlineData("Outputs.Total = ComplexQuery.LookupArray { DataGroup IsEqualTo \"Shop.Sales.Order\" JoinQuery { Join { DataGroup IsEqualTo \"Shop.Sales.Line\" Text.CaseInsensitiveStartsWith( Name, \"a\" ) } Columns { Name } } }", "\"Line.Name LIKE '{0}%'\"")]
        public void StatementBecomesSource(string statement, string source)
        {
            using (var harness = new GrammarBuildHarness())
            {
                // Since and Until are declared here as Date inputs, unlike in Io, because the
                // MinutesBetween and text rows refer to them.
                harness.WriteIl("Sales_CalculateTotal.pil", $"Process Shop.Sales.CalculateTotal\n    {statement}\nEndProcess\n" +
                    "ProcessInputs\n    Date Since\n    Date Until\nEndProcessInputs\nProcessOutputs\n    Integer Total\nEndProcessOutputs\n");

                Assert.True(Run(harness));
                Assert.Contains(source, harness.Output("/Process/Sales/CalculateTotalProcess.cs"));
            }
        }

        [Fact]
        public void RestEndpointBecomesControllerAndServiceProcess()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // The endpoint block follows the process and its inputs and outputs; its Method
                // and UriTemplate become the controller's HttpGet route.
                harness.WriteIl("Sales_GetOrder.pil", Process("GetOrder") +
                    "RestServiceEndpoint\n    Category = \"Sales\"\n    Title = \"Get order\"\n    Description = \"Gets an order\"\n" +
                    "    Namespace = \"http://shop.example/sales\"\n    Method = \"GET\"\n    UriTemplate = \"orders/{Quantity}\"\nEndRestServiceEndpoint\n");

                Assert.True(Run(harness));
                var controller = harness.Output("/Rest/Sales/GetOrderController.cs");
                Assert.Contains("public class GetOrderController : ControllerBase {", controller);
                Assert.Contains("[HttpGet( \"orders/{Quantity}\" )]", controller);
                // Quantity is an Integer input, so the route segment {Quantity} becomes an int
                // parameter of the action.
                Assert.Contains("public GetOrderServiceOutputs SalesGetOrderProcess( int Quantity, bool isEvent = false ) {", controller);
                Assert.Contains("class GetOrderServiceProcess", harness.Output("/GetOrderServiceProcess.cs"));
            }
        }

        [Fact]
        public void GrpcEndpointBecomesServiceContract()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // The gRPC endpoint gives only a namespace; both the generated contract and the
                // per-library service are checked.
                harness.WriteIl("Sales_GetPrice.pil", Process("GetPrice") + "GrpcServiceEndpoint\n    Namespace = \"shop.sales\"\nEndGrpcServiceEndpoint\n");

                Assert.True(Run(harness));
                var contract = harness.Output("/GetPriceServiceContract.cs");
                Assert.Contains("GetPriceServiceOutputs GetPriceProcess( GetPriceServiceInputs inputs );", contract);
                Assert.Contains("var getPriceServiceProcess = new GetPriceServiceProcess {", contract);
                // The service contract is named after the library, Sales.
                Assert.Contains("[ServiceContract( Name = \"Sales\" )]", harness.Output("/GrpcService/Sales/SalesService.cs"));
            }
        }

        [Fact]
        public void ViewProcessBecomesViewProcessClass()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Sales_ShowOrder.vpil", "ViewProcess Shop.Sales.ShowOrder\n    Outputs.Total = Inputs.Quantity\nEndViewProcess\n" + Io);

                // View processes come from .vpil files through their own gateway and derive from
                // ShopViewProcess rather than ShopProcess.
                Assert.True(Run(new ViewProcessParserGateway(), harness));
                var source = harness.Output("/ShowOrderProcess.cs");
                Assert.Contains("public class ShowOrderProcess : ShopViewProcess {", source);
                Assert.Contains("Outputs.Total = Inputs.Quantity;", source);
            }
        }

        [Fact]
        public void BaseClassesIgnoreEveryGeneratedProcess()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // Adds a second copy of a name the harness already lists as provided.
                harness.Settings.Project.RenravelProvidedFullyQualifiedNames.Add("Renravel.Security.User");
                harness.WriteIl("Sales_ApproveVehicle.pil", Process("ApproveVehicle"));
                // ApproveCar derives from ApproveVehicle, so its class must inherit the generated
                // ApproveVehicleProcess by full name.
                harness.WriteIl("Sales_ApproveCar.pil", "DerivedProcess Shop.Sales.ApproveCar : Shop.Sales.ApproveVehicle\n    Outputs.Total = 2\nEndDerivedProcess\n" + Io);
                var gateway = new ProcessParserGateway();
                gateway.Flush();

                Assert.True(Run(gateway, harness));
                // WriteBaseClasses runs on the same gateway after Parse and writes the
                // EntityDbContext part that tells the model builder to ignore both process
                // classes.
                gateway.WriteBaseClasses(harness.Settings);
                Assert.Contains("public class ApproveCarProcess : Shop.Sales.Process.ApproveVehicleProcess {", harness.Output("/ApproveCarProcess.cs"));
                var dbContext = harness.Output("/EntityDbContext.Generated1.cs");
                Assert.Contains("modelBuilder.Ignore<Shop.Sales.Process.ApproveVehicleProcess>();", dbContext);
                Assert.Contains("modelBuilder.Ignore<Shop.Sales.Process.ApproveCarProcess>();", dbContext);
            }
        }

        [Fact]
        public void SyntaxErrorIsReportedAtItsLine()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // The assignment on the file's second line has no right-hand side.
                harness.WriteIl("Sales_CalculateTotal.pil", "Process Shop.Sales.CalculateTotal\n    Outputs.Total = \nEndProcess\n" + Io);

                Assert.False(Run(harness));
                // Exactly one error is logged, and it points at the .pil file and at that line.
                var error = Assert.Single(harness.Errors);
                Assert.EndsWith("Sales_CalculateTotal.pil", error.File);
                Assert.Equal(2, error.LineNumber);
            }
        }
    }
}
