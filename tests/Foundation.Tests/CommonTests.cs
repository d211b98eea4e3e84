/*
 * Checks several common-library helpers by their observable results. OpenAPI and proto text are
 * parsed into service descriptions, and version-control flags decide whether editing is allowed.
 * Background work sends its exception to an error callback, and folder synchronization reports
 * deletions through a callback. Each test builds its own input, either in memory or under a fresh
 * temp folder, so no test depends on another's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Renravel.Common;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.GrpcService;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Dal.Interface;
using Xunit;

namespace Foundation.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// This one-operation OpenAPI 3 document is shared by both REST tests. Its HTTP security
        /// scheme is basic. The refusal test makes its bearer variant by exact text replacement, so
        /// the spacing of the "scheme" pair must stay as written.
        /// </summary>
        private const string OpenApi = @"{
  ""openapi"": ""3.0.1"",
  ""info"": { ""title"": ""Pets"", ""version"": ""1"" },
  ""servers"": [ { ""url"": ""http://127.0.0.1:5000"" } ],
  ""paths"": {
    ""/pets/{petId}"": {
      ""get"": {
        ""operationId"": ""GetPetById"",
        ""tags"": [ ""Pets"" ],
        ""security"": [ { ""basicAuth"": [] } ],
        ""parameters"": [ { ""name"": ""petId"", ""in"": ""path"", ""required"": true, ""schema"": { ""type"": ""integer"" } } ],
        ""responses"": { ""200"": { ""description"": ""ok"", ""content"": { ""application/json"": { ""schema"": { ""$ref"": ""#/components/schemas/Pet"" } } } } }
      }
    }
  },
  ""components"": {
    ""securitySchemes"": { ""basicAuth"": { ""type"": ""http"", ""scheme"": ""basic"" } },
    ""schemas"": { ""Pet"": { ""type"": ""object"", ""required"": [ ""name"" ], ""properties"": { ""name"": { ""type"": ""string"" }, ""tags"": { ""type"": ""array"", ""items"": { ""type"": ""string"" } } } } }
  }
}";

        [Fact]
        public void RestServiceInformationIsReadFromOpenApiDocument()
        {
            // The expected parse turns the operation id GetPetById into snake case get_pet_by_id
            // and drops the leading slash from the path. It takes the tag as the category and
            // resolves the $ref response to the schema name Pet.
            var information = RestServiceUtil.GetRestServiceInformation(OpenApi);

            var method = information.RestMethods.Single();
            Assert.Equal("get_pet_by_id", method.Name);
            Assert.Equal("pets/{petId}", method.Path);
            Assert.Equal("Pets", method.Category);
            // The path parameter petId is expected as pet_id, the same snake-case conversion that
            // the method name gets.
            Assert.Equal("pet_id", method.PathInputs.Single().VariableName);
            Assert.Equal("Pet", method.Outputs.Single().Type);
            Assert.Equal("basicAuth", method.RestSecurityProperties.Single().ContactName);
            var pet = information.RestEntities.Single(entity => entity.Name == "Pet");
            // The name property counts as required because the schema's required array lists it.
            // The tags property counts as a list because its type is array.
            Assert.True(pet.RestProperties.Single(property => property.Name == "name").IsRequired);
            Assert.True(pet.RestProperties.Single(property => property.Name == "tags").IsList);
        }

        [Fact]
        public void UnsupportedHttpSchemeIsRefused()
        {
            // Replace only changes the text if it contains the pair with exactly one space after
            // the colon. Otherwise the document stays basic and the Throws assertion fails.
            var bearer = OpenApi.Replace(@"""scheme"": ""basic""", @"""scheme"": ""bearer""");

            Assert.Throws<ApplicationException>(() => RestServiceUtil.GetRestServiceInformation(bearer));
        }

        [Fact]
        public void GrpcServiceInformationIsReadFromProto()
        {
            const string proto = @"syntax = ""proto3"";
package shop;
message OrderRequest { int32 order_id = 1; string customer_name = 2; }
message OrderReply { string status = 1; }
service Orders { rpc GetOrder (OrderRequest) returns (OrderReply); }";

            // The proto's snake_case fields order_id and customer_name are expected as camelCase
            // variable names, in declaration order.
            var information = GrpcServiceUtil.GetGrpcServiceInformation("Shop", proto, "http://127.0.0.1:5001");

            var request = information.Entities.Single(entity => entity.Name == "OrderRequest");
            Assert.Equal(new[] { "orderId", "customerName" }, request.Properties.Select(property => property.VariableName));
            // Making the reply field's type the undeclared message Status must make type
            // resolution fail. Assert.Throws matches the exact type, so a plain Exception with
            // this exact message is required.
            var error = Assert.Throws<Exception>(() => GrpcServiceUtil.GetGrpcServiceInformation("Shop", proto.Replace("string status", "Status status"), "http://127.0.0.1:5001"));
            Assert.Equal("type not found: 'Status'", error.Message);
        }

        [Fact]
        public void OfflineItemsAreEditableOnlyWhenWriteable()
        {
            // Offline alone blocks editing, but Offline combined with Writeable allows it. The
            // check therefore reads the values as bit flags, not as single states.
            Assert.False(VersionControlStatus.Offline.IsChangeAllowed());
            Assert.True((VersionControlStatus.Offline | VersionControlStatus.Writeable).IsChangeAllowed());
            Assert.True(VersionControlStatus.CheckedOutToCurrentUser.IsChangeAllowed());
        }

        [Fact]
        public async Task BackgroundFailureGoesToTheErrorHandler()
        {
            Exception reported = null;
            var succeeded = false;

            // The work delegate throws, so the success callback must not run and the error
            // callback must receive that exception. Awaiting the call lets both callbacks run
            // before the assertions read the locals.
            await BackgroundTaskUtil.ExecuteAsync(() => throw new InvalidOperationException("load failed"), () => succeeded = true, exception => reported = exception);

            Assert.False(succeeded);
            Assert.Equal("load failed", reported.Message);
        }

        [Fact]
        public void SynchronizingDeletesAFileNamedLikeADeletedFolder()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            // The destination gets a folder Parts next to a file Parts.xml, while the source stays
            // empty. Parent turns the created Parts folder back into the destination root.
            var destination = Directory.CreateDirectory(Path.Combine(root, "destination", "Parts")).Parent.FullName;
            File.WriteAllText(Path.Combine(destination, "Parts.xml"), "<Parts />");
            var deleted = new List<string>();

            try
            {
                // Only the deletion callback records anything; the copy callbacks do nothing and
                // the last argument is null. The expected result is that both the folder and the
                // file sharing its base name are reported deleted, with the folder first.
                FileSystemAccessServiceUtil.SynchronizeFolders(source, destination, (from, to) => { }, deleted.Add, (to, from) => { }, null);
            }
            finally
            {
                // Cleanup runs in finally, so the temp tree is removed even if synchronization
                // throws. The assertion afterwards reads only the recorded list, not the disk.
                Directory.Delete(root, true);
            }

            Assert.Equal(new[] { "Parts", "Parts.xml" }, deleted.Select(Path.GetFileName));
        }
    }
}
