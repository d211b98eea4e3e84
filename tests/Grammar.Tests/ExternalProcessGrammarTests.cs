/*
 * Parses one external-process IL model and checks two outputs. One is the generated process class;
 * the other is the shared base class, which Run writes only after a successful parse.
 */
using VelroLor.Grammar.ExternalProcess.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class ExternalProcessGrammarTests
    {
        // As ExternalProcessCodeGenerator writes an external process.
        private const string ComputeTax =
            "ExternalProcess Sales.Tax.ComputeTax\r\n\r\n" +
            "    ProcessName = \"Acme.Tax.Calculator.Compute\"\r\n\r\n" +
            "EndExternalProcess\r\n\r\n" +
            "ExternalProcessInputs\r\n\r\n" +
            "    Decimal Amount MapsTo decimal amount\r\n\r\n" +
            "EndExternalProcessInputs\r\n\r\n" +
            "ExternalProcessOutputs\r\n\r\n" +
            "    Decimal Tax MapsTo decimal tax\r\n\r\n" +
            "EndExternalProcessOutputs\r\n";

        // As RenravelLibrary.GenerateLibraryCSharp runs it: base classes only after a clean parse.
        private static bool Run(GrammarBuildHarness harness)
        {
            // A fresh gateway is used per run, and registering the harness as logger sends parse
            // errors to its Errors list.
            var gateway = new ExternalProcessParserGateway();
            gateway.RegisterLogger(harness);
            try
            {
                var result = gateway.Parse(harness.Settings);
                if (result)
                {
                    gateway.WriteBaseClasses(harness.Settings);
                }

                return result;
            }
            finally
            {
                // Unregistering in finally frees the gateway's single logger slot even if parsing
                // or base-class writing throws. A second registration while the slot is held
                // throws, as the service-process tests show.
                gateway.UnregisterLogger();
            }
        }

        [Fact]
        public void ExternalProcessBecomesAProcessClassAndItsBase()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Tax_ComputeTax_5.epil", ComputeTax);

                Assert.True(Run(harness));
                Assert.Empty(harness.Errors);
                // The output path follows the library Sales, the middle name Tax and the process
                // name ComputeTax. The class name adds Process and derives from a base named after
                // the project Shop.
                var source = harness.Output("/Sales/ExternalProcessReference/Tax/Process/ComputeTax.cs");
                Assert.Contains("public class ComputeTaxProcess : ShopExternalProcess {", source);
                // ProcessName becomes the called method. The mapped input is passed as its
                // argument, and its result is assigned to the mapped output.
                Assert.Contains("Outputs.Tax = Acme.Tax.Calculator.Compute( Inputs.Amount );", source);
                Assert.Contains("public Decimal Amount { get; set; }", source);
                Assert.Contains("class ShopExternalProcess", harness.Output("ShopExternalProcess.cs"));
            }
        }
    }
}
