/*
 * Runs the data-transfer grammar over .dtil text written into a GrammarBuildHarness and checks the
 * C# it generates. Each test writes IL files, parses them with a new DataTransferParserGateway,
 * and reads generated files back from the harness by path. The harness's collected errors show how
 * one bad file is reported while the remaining files are still generated.
 */
using System.IO;
using VelroLor.Grammar.DataTransfer.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class DataTransferGrammarTests
    {
        /// <summary>
        /// A REST transfer object mapped to Order with a string field mapped to reference and a
        /// LineDto list mapped to lines, written with CRLF line ends.
        /// </summary>
        private const string OrderDto =
            "RestServiceDataTransfer Sales.Billing.OrderDto MapsTo Order\r\n" +
            "    String Reference MapsTo String reference\r\n" +
            "    List<Sales.Billing.LineDto> Lines MapsTo List<Line> lines At 2\r\n" +
            "EndRestServiceDataTransfer";

        // As RenravelLibrary.GenerateLibraryCSharp runs it.
        private static bool Run(GrammarBuildHarness harness) => harness.Parse(new DataTransferParserGateway());

        [Fact]
        public void RestDataTransferBecomesAContractClass()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Billing_OrderDto_7.dtil", OrderDto);

                Assert.True(Run(harness));
                Assert.Empty(harness.Errors);
                Assert.True(harness.Succeeded);
                // REST output is looked up under RestServiceReference, then the Billing namespace
                // segment, then a DataTransfer folder.
                var source = harness.Output("/Sales/RestServiceReference/Billing/DataTransfer/OrderDto.cs");
                Assert.Contains("namespace Sales.Billing.DataTransfer {", source);
                Assert.Contains("public class OrderDto : ALDENORSerializer {", source);
                Assert.Contains("[JsonPropertyName( \"reference\" )]", source);
                // The list's element type loses its namespace: Sales.Billing.LineDto becomes
                // LineDto.
                Assert.Contains("public List<LineDto> Lines { get; set; }", source);
            }
        }

        [Theory]
        [InlineData("SoapServiceDataTransfer", "Soap")]
        [InlineData("GrpcServiceDataTransfer", "Grpc")]
        public void YesNoListKeepsTheDomainListItSerializes(string keyword, string service)
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Billing_AnswersDto_9.dtil",
                    keyword + " Sales.Billing.AnswersDto MapsTo Answers\r\n" +
                    "    List<YesNoQuestion> Answers MapsTo List<Boolean> answers At 1\r\n" +
                    "End" + keyword);

                Assert.True(Run(harness));
                var source = harness.Output("/" + service + "ServiceReference/Billing/DataTransfer/AnswersDto.cs");
                // Items added through Answers must reach the serialized ExternalAnswers.
                Assert.Contains("public List<YesNoQuestion> Answers { get; set; }", source);
                // The serialized side is computed from Answers on every read, casting each entry
                // to bool; a null list stays null.
                Assert.Contains("get { return Answers == null ? null : Answers.Select( yesNoQuesion => ( bool )yesNoQuesion ).ToArray(); }", source);
            }
        }

        [Fact]
        public void SyntaxErrorIsLoggedAndTheOtherFilesStillBuild()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Billing_OrderDto_7.dtil", OrderDto);
                Directory.CreateDirectory(Path.Combine(harness.Settings.InputPath, "Broken"));
                // The second line has no MapsTo, so this file fails to parse; it lies in a
                // subfolder, and its reported error shows subfolders are read too.
                harness.WriteIl("Broken/Billing_Bad_8.dtil", "RestServiceDataTransfer Sales.Billing.Bad MapsTo Bad\n    String Reference Reference\nEndRestServiceDataTransfer");

                // One bad file makes the whole run return false, yet OrderDto is still generated.
                Assert.False(Run(harness));
                Assert.False(harness.Succeeded);
                var error = Assert.Single(harness.Errors);
                Assert.EndsWith("Billing_Bad_8.dtil", error.File);
                Assert.Equal(1, error.LineNumber); // Irony counts lines from 0: the second line
                Assert.Equal("Sales", error.SenderName);
                Assert.Contains("class OrderDto", harness.Output("/DataTransfer/OrderDto.cs"));
            }
        }

        [Fact]
        public void BaseClassesAreTheJsonHelpersOfTheProject()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // Needs no IL: WriteBaseClasses writes the shared JSON helpers on its own.
                new DataTransferParserGateway().WriteBaseClasses(harness.Settings);

                Assert.Contains("public class JsonUtility {", harness.Output("/Library/Shop/RestServiceReference/JsonUtility.cs"));
                Assert.Contains("public class NullableDateJsonConverter : JsonConverter<NullableDate> {", harness.Output("/Library/Shop/RestServiceReference/NullableDateJsonConverter.cs"));
            }
        }
    }
}
