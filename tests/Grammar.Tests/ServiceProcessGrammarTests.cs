/*
 * Parses service-process IL in its SOAP and gRPC forms and checks the generated client and process
 * classes. It also checks the gateway's one-logger-at-a-time rule and the project-level client
 * bases, which are written without any parse.
 */
using VelroLor.Grammar.ServiceProcess.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class ServiceProcessGrammarTests
    {
        // As SoapServiceProcessILCodeGenerator writes a SOAP service process.
        private const string GetForecast =
            "SoapServiceProcess Sales.Weather.GetForecast\r\n\r\n" +
            "    ServiceAddressName = \"WeatherService\"\r\n" +
            "    ServiceNamespace = \"http://example.com/weather\"\r\n" +
            "    Method = \"GetForecast\"\r\n" +
            "    Action = \"http://example.com/weather/GetForecast\"\r\n" +
            "    ReplyAction = \"\"\r\n" +
            "    Use = \"Literal\"\r\n" +
            "    Style = \"Document\"\r\n" +
            "    SoapVersion = \"Soap11\"\r\n" +
            "    IsSecureConnection = \"False\"\r\n" +
            "    ConfigurationName = \"WeatherSoap\"\r\n\r\n" +
            "EndSoapServiceProcess\r\n\r\n" +
            "SoapServiceProcessInputs\r\n\r\n" +
            "    String City MapsTo string city\r\n\r\n" +
            "EndSoapServiceProcessInputs\r\n\r\n" +
            "SoapServiceProcessOutputs\r\n\r\n" +
            "    Integer Temperature MapsTo int temperature\r\n\r\n" +
            "EndSoapServiceProcessOutputs\r\n";

        private static bool Run(GrammarBuildHarness harness) => harness.Parse(new ServiceProcessParserGateway());

        [Fact]
        public void SoapServiceProcessBecomesClientAndProcessClasses()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Weather_GetForecast_3.spil", GetForecast);

                Assert.True(Run(harness));
                Assert.Empty(harness.Errors);
                // The process class name adds Process to the method name and derives from a base
                // named after the project.
                Assert.Contains("public class GetForecastProcess : ShopServiceProcess {", harness.Output("/SoapServiceReference/Weather/Process/GetForecastProcess.cs"));
                var client = harness.Output("/SoapServiceReference/Weather/Client/GetForecastClient.cs");
                // Action and ReplyAction are copied unchanged into the OperationContract
                // attribute.
                Assert.Contains("[OperationContract( Action = \"http://example.com/weather/GetForecast\", ReplyAction = \"\" )]", client);
                // The operation signature pairs the output's C# type int with the input's IL type
                // String and its mapped name city.
                Assert.Contains("int GetForecast( String city );", client);
            }
        }

        [Fact]
        public void GrpcClientCarriesANullableDate()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // A minimal gRPC model with no outputs and one NullableDate input mapped to since.
                harness.WriteIl("Weather_GetForecast_3.spil",
                    "RenravelGrpcServiceProcess Sales.Weather.GetForecast\r\n    Method = \"GetForecast\"\r\nEndRenravelGrpcServiceProcess\r\n" +
                    "RenravelGrpcServiceProcessInputs\r\n    NullableDate Since MapsTo NullableDate since\r\nEndRenravelGrpcServiceProcessInputs\r\n" +
                    "RenravelGrpcServiceProcessOutputs\r\nEndRenravelGrpcServiceProcessOutputs\r\n");

                Assert.True(Run(harness));
                var client = harness.Output("/GrpcServiceReference/Weather/Client/GetForecastClient.cs");
                // The wire property is a nullable protobuf Timestamp named with the External
                // prefix plus the mapped name.
                Assert.Contains("public Timestamp? Externalsince { get; set; }", client);
                // A non-null date is marked as UTC before it is stored, and null passes through
                // unchanged.
                Assert.Contains("set { Externalsince = value.HasValue ? DateTime.SpecifyKind( value.Value, DateTimeKind.Utc ) : value; }", client);
            }
        }

        [Fact]
        public void OnlyOneLoggerAtATime()
        {
            using (var first = new GrammarBuildHarness())
            using (var second = new GrammarBuildHarness())
            {
                var gateway = new ServiceProcessParserGateway();
                // While first holds the logger slot, registering second must throw
                // ApplicationException. The finally block releases the slot so the later Run can
                // register second.
                gateway.RegisterLogger(first);
                try
                {
                    Assert.Throws<System.ApplicationException>(() => gateway.RegisterLogger(second));
                }
                finally
                {
                    gateway.UnregisterLogger();
                }

                // A lone header line must fail to parse with exactly one error. That error must
                // reach second and not first, which shows the earlier logger was fully released.
                second.WriteIl("Weather_GetForecast_3.spil", "SoapServiceProcess Sales.Weather.GetForecast");
                Assert.False(Run(second));
                Assert.Single(second.Errors);
                Assert.Empty(first.Errors);
            }
        }

        [Fact]
        public void BaseClassesAreTheProjectServiceClients()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // WriteBaseClasses runs without Parse or a registered logger and writes the
                // project's REST and gRPC client bases under Library/Shop.
                new ServiceProcessParserGateway().WriteBaseClasses(harness.Settings);

                // The REST base is abstract and implements an interface named after the project.
                // The gRPC base is generic over a contract that must be a class.
                Assert.Contains("public abstract class ShopRestClient : IShopRestClient {", harness.Output("/Library/Shop/RestServiceReference/ShopRestClient.cs"));
                Assert.Contains("public class ShopGrpcClient<TServiceContract> where TServiceContract : class {", harness.Output("/Library/Shop/GrpcServiceReference/ShopGrpcClient.cs"));
            }
        }
    }
}
