/*
 * Unit tests for the core runtime: the conversions and equality of the secured-text and nullable
 * value types, round trips and expiry in the time-aware cryptographer, settings lookups, the
 * query-permission flag, entity creation, the custom query provider and the WHERE clause of a
 * complex query. The two nested classes at the end give the entity and provider tests the smallest
 * concrete subclasses they need.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using VelroLor.Core.Configuration;
using VelroLor.Core.Model;
using VelroLor.Core.Repository;
using VelroLor.Core.Utility;
using VelroLor.Data;
using Xunit;

namespace Runtime.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SecuredTextSurvivesItsEncryptedStringForm()
        {
            // The implicit conversion to string yields the encrypted form, and the conversion back
            // restores a value that compares equal to a freshly built one.
            string stored = new SecuredText("s3cret");
            SecuredText restored = stored;
            Assert.NotEqual("s3cret", stored);
            // The assertion expects EncryptedTextValue to hold the plain text after the round
            // trip.
            Assert.Equal("s3cret", restored.EncryptedTextValue);
            Assert.True(restored == new SecuredText("s3cret"));
        }

        [Fact]
        public void NullableValuesEqualNullOnlyWhenTheyAreNull()
        {
            NullableDate date = null;
            NullableDecimal amount = null;
            NullableInteger count = null;
            // Variables assigned null must compare equal to null through the types' equality
            // operators, while default-constructed instances must not.
            Assert.True(date == null && amount == null && count == null);
            Assert.False(new NullableDate() == null || new NullableDecimal() == null || new NullableInteger() == null);
        }

        [Fact]
        public void TimeAwareCryptographerGivesBackTheInteger()
        {
            Assert.Equal(42, TimeAwareCryptographer.DecryptInteger(TimeAwareCryptographer.Encrypt(42)));
        }

        [Fact]
        public void TimeAwareCryptographerRefusesAnExpiredValue()
        {
            // The negative second argument gives the value a lifetime that has already run out, so
            // Decrypt must refuse it.
            var expired = TimeAwareCryptographer.Encrypt("order", -1);
            Assert.Throws<InvalidOperationException>(() => TimeAwareCryptographer.Decrypt(expired));
        }

        [Fact]
        public void AppSettingsResolveRestServiceAddressesFromAppSettingsJson()
        {
            // These expected strings must match the settings files deployed with the test project.
            Assert.Equal("http://localhost:5100/api", AppSettings.Instance.GetRestServiceBaseUrl("Invoices", "Default"));
            Assert.Equal("api_key", AppSettings.Instance.GetRestService("Invoices").SecurityDefinitions[0].ParameterName);
            Assert.Equal(new[] { "http://localhost:4200" }, AppSettings.Instance.GetCorsOrigins());
        }

        [Fact]
        public void MachineSpecificSettingsOverrideAppSettingsJson()
        {
            // The assertion expects this address from the machine-specific layer, which takes
            // precedence over appsettings.json.
            Assert.Equal("http://localhost:5301", AppSettings.Instance.GetGrpcServiceBaseUrl("Stock"));
        }

        [Fact]
        public async Task QueryPermissionIsKeptPerContext()
        {
            RepositoryStatus.SetToQueriesNotAllowed();
            Assert.False(RepositoryStatus.QueriesAllowed);
            // LongRunning runs the read on a dedicated thread, so it returning true shows that the
            // refusal set on this thread is not shared with other threads.
            Assert.True(await Task.Factory.StartNew(() => RepositoryStatus.QueriesAllowed, TaskCreationOptions.LongRunning));
            // Resets the flag so later tests on this thread can still query.
            RepositoryStatus.SetToQueriesAllowed();
            Assert.True(RepositoryStatus.QueriesAllowed);
        }

        [Fact]
        public void EntitiesAreRefusedWithoutALicence()
        {
            // The test expects a type initializer in Customer's chain to fail, so construction
            // surfaces as TypeInitializationException.
            Assert.Throws<TypeInitializationException>(() => new Customer());
        }

        [Fact]
        public void QueryProviderBuildsAQueryOfTheSequenceElementType()
        {
            var provider = new ListQueryProvider();
            // The constant's type is CustomIQueryAble<int>, so the provider takes int as the
            // element type; a plain int constant is not a sequence and is rejected.
            var query = ((IQueryProvider)provider).CreateQuery(Expression.Constant(new CustomIQueryAble<int>(provider)));
            Assert.Equal(typeof(int), query.ElementType);
            Assert.Throws<ArgumentOutOfRangeException>(() => ((IQueryProvider)provider).CreateQuery(Expression.Constant(5)));
        }

        [Theory]
        [InlineData("Status = 'A' OR Status = 'B'", "Status = 'A' OR Status = 'B'")]
        [InlineData("Name = 'O''Brien'", "Name = 'O''Brien'")]
        public void CrossQueryCriterionKeepsEachLiteralWithItsQuotesDoubledOnce(string criterion, string sql)
        {
            // The criterion must reach the WHERE clause unchanged: the OR keeps both comparisons,
            // and the already doubled quote in O''Brien is not doubled again.
            var query = new ComplexQuery { CrossQueryCriteriaExpressions = { criterion } };
            Assert.EndsWith($"WHERE {sql}", query.GetQueryText());
        }

        /// <summary>
        /// Smallest concrete entity: storing does nothing and equality is by reference.
        /// </summary>
        private class Customer : ReadOnlyEntity
        {
            public override void Store(VelroLor.Core.Event.ALDENOREventRegistration aldeNorEventRegistration) { }

            public override bool Equals(ALDENOREntity other) => ReferenceEquals(this, other);
        }

        /// <summary>
        /// Query text is the expression's own text, and execution returns null, which is enough for
        /// the CreateQuery test.
        /// </summary>
        private class ListQueryProvider : CustomQueryProvider
        {
            public override string GetQueryText(Expression expression) => expression.ToString();

            public override object Execute(Expression expression) => null;

            public override object ReturnSingleResult(Expression expression) => null;
        }
    }
}
