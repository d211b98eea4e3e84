/*
 * Runs the entity grammar over .eil text through a GrammarBuildHarness and checks the generated
 * model, repository, map, history and base-class sources by searching their text. Run calls Flush
 * on the gateway before parsing, so entities from an earlier run do not reach this one. Several
 * tests call WriteBaseClasses alone and pin single generated lines that fix runtime behaviour. Two
 * tests read the parsed node tree or the reported errors directly.
 */
using VelroLor.Grammar.Entity.Gateway;
using Xunit;

namespace Grammar.Tests
{
    public class EntityGrammarTests
    {
        /// <summary>
        /// Order has a described text field, a nullable integer and a child list of OrderLine with
        /// its own Product field, which is enough to produce model, child model, repository, map
        /// and history files.
        /// </summary>
        private const string OrderIl =
            "Entity Shop.Sales.Order\n// EntityDescription: A customer order\nText                CustomerName\nInteger?            Quantity\n" +
            "ChildEntityList<Shop.Sales.OrderLine> Lines\nText                Product\nEndChildEntityList\nEndEntity\n";

        // As RenravelProject.BuildEntityModel runs it.
        private static bool Run(GrammarBuildHarness harness)
        {
            var gateway = new EntityParserGateway();
            // Flush comes before Parse; the test on base classes shows that without it entities
            // from an earlier build would still be mapped.
            gateway.Flush();
            return harness.Parse(gateway);
        }

        [Fact]
        public void EntityBecomesModelRepositoryAndMap()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Shop_Entity.eil", OrderIl);

                Assert.True(Run(harness));
                var order = harness.Output("/Shop/Model/Order.cs");
                Assert.Contains("namespace Shop.Sales.Model {", order);
                Assert.Contains("/// A customer order", order);
                Assert.Contains("public class Order : BaseEntity, IEquatable<Order> {", order);
                Assert.Contains("public string CustomerName { get; set; }", order);
                // Integer? becomes the NullableInteger wrapper, not a C# nullable int.
                Assert.Contains("public NullableInteger Quantity {", order);
                Assert.Contains("public List<OrderLine> Lines {", order);
                // The child entity gains a key named after its parent: Order gives OrderId.
                Assert.Contains("public int OrderId { get; set; }", harness.Output("/Shop/Model/OrderLine.cs"));
                Assert.Contains("class OrderRepository", harness.Output("/Shop/Repository/OrderRepository.cs"));
                Assert.Contains("class OrderMap", harness.Output("/EFConfiguration/OrderMap.cs"));
            }
        }

        [Fact]
        public void DeletedRecordIsRestoredFromItsHistoryRow()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Shop_Entity.eil", OrderIl);

                Assert.True(Run(harness));
                var history = harness.Output("/Model/OrderHistory.cs");
                Assert.Contains("var restoredOrder = CreateOrderFromHistory( entityHistory );", history);
                Assert.Contains("restoredOrder.InMemoryState = InMemoryState.Added;", history);
            }
        }

        [Fact]
        public void MapsEntityListsAndDefaultsBecomeMembers()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // Vehicle has a defaulted integer, a reference to the enumeration-style Colour
                // with one data value, a process map, an entity map and a list of Garage.
                harness.WriteIl("Shop_Entity.eil",
                    "Entity Shop.Sales.Vehicle\nInteger Wheels Default = 4\nShop.Sales.Colour Colour\n" +
                    "ProcessMap Approve ToProcess Shop.Sales.ApproveVehicle RootProcess Shop.Sales.ApproveVehicle\n" +
                    "EnumerationEntityMap CreateColour Returns Shop.Sales.Colour\nEntityList<Shop.Sales.Garage> Garages\nEndEntity\n" +
                    "Entity Shop.Sales.Colour\nText Description\nDataValues\nDataValue\nDescription = \"Red\"\nEndDataValue\nEndDataValues\nEndEntity\n" +
                    "Entity Shop.Sales.Garage\nText Address\nEndEntity\n");

                Assert.True(Run(harness));
                var vehicle = harness.Output("/Shop/Model/Vehicle.cs");
                Assert.Contains("Wheels = 4;", vehicle);
                Assert.Contains("public virtual Shop.Sales.Process.ApproveVehicleProcess ApproveProcess {", vehicle);
                Assert.Contains("public Shop.Sales.Model.Colour CreateColour { get { return CreateColourOverride; } }", vehicle);
                Assert.Contains("public List<Garage> Garages {", vehicle);
                // The entity list yields a repository query keyed on the owning vehicle's id.
                Assert.Contains("IQueryable<Shop.Sales.Model.Garage> QueryAllGarages( int vehicleId )", harness.Output("/Shop/Repository/VehicleRepository.cs"));
            }
        }

        [Fact]
        public void BaseClassesMapOnlyTheEntitiesOfTheLastBuild()
        {
            using (var earlier = new GrammarBuildHarness())
            using (var harness = new GrammarBuildHarness())
            {
                earlier.WriteIl("Shop_Entity.eil", "Entity Shop.Sales.Garage\nText Address\nEndEntity\n");
                // earlier parses only Garage; the second Run flushes first, so the DbContext
                // written afterwards lists Order and OrderLine but no Garage.
                Assert.True(Run(earlier));
                harness.WriteIl("Shop_Entity.eil", OrderIl);

                Assert.True(Run(harness));
                new EntityParserGateway().WriteBaseClasses(harness.Settings);
                var dbContext = harness.Output("/EntityDbContext.Generated.cs");
                Assert.Contains("public DbSet<Shop.Sales.Model.Order> ", dbContext);
                Assert.Contains("public DbSet<Shop.Sales.Model.OrderLine> ", dbContext);
                Assert.DoesNotContain("Garage", dbContext);
            }
        }

        [Fact]
        public void EventInputsXmlEscapesTextValues()
        {
            using (var harness = new GrammarBuildHarness())
            {
                new EntityParserGateway().WriteBaseClasses(harness.Settings);

                // A text input such as "a < b & c" must read back from the inputs XML as written.
                Assert.Contains("String.Format( \"{0}{1}{2}{3}\", inputsXml, openingTag, variableValue is string ? System.Security.SecurityElement.Escape( ( string ) variableValue ) : variableValue, closingTag );",
                    harness.Output("/Model/EventProcess.cs"));
            }
        }

        [Fact]
        public void ChangedBinaryValueIsDetectedByItsBytes()
        {
            using (var harness = new GrammarBuildHarness())
            {
                new EntityParserGateway().WriteBaseClasses(harness.Settings);

                // A picture column changed from { 1 } to { 2 } is a change, so the entity is saved as Modified.
                Assert.Contains("? !( ( byte[] )originalValue.Value ).SequenceEqual( ( byte[] )currrentValues[originalValue.Key] ) :",
                    harness.Output("/Repository/EntityDbContext.cs"));
            }
        }

        [Fact]
        public void StoredRegistrationCopyReplacesTheTrackedOne()
        {
            using (var harness = new GrammarBuildHarness())
            {
                new EntityParserGateway().WriteBaseClasses(harness.Settings);

                // A registration loaded again and then stored as a changed copy is saved, not skipped.
                Assert.Contains("dbContext.Entry( trackedEventRegistration ).State = EntityState.Detached;", harness.Output("/Repository/EventRegistrationRepository.cs"));
            }
        }

        [Fact]
        public void EmptyNullableDecimalConvertsToAnEmptyNullableCurrency()
        {
            using (var harness = new GrammarBuildHarness())
            {
                new EntityParserGateway().WriteBaseClasses(harness.Settings);

                // A discount with no value assigned to a nullable amount stays empty rather than becoming 0.
                Assert.Matches(@"operator NullableCurrency\( NullableDecimal decimalValue \) \{\s*return new NullableCurrency\( decimalValue\.RawDecimal \);", harness.Output("/Model/NullableCurrency.cs"));
            }
        }

        [Fact]
        public void ReadOnlyEntitySelectsTheColumnsItsMaterializerReads()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Shop_Entity.eil",
                    "ReadOnlyEntity Shop.Sales.GarageSummary\nStartQuery\nSELECT Address, VehicleId, Rent, RentCurrencyDefinitionId FROM Sales.Garage\nEndQuery\n" +
                    "Text Address\nShop.Sales.Vehicle Vehicle\nCurrency Rent\nEndReadOnlyEntity\n" +
                    "Entity Shop.Sales.Vehicle\nText Name\nEndEntity\n");

                Assert.True(Run(harness));
                var repository = harness.Output("/Repository/GarageSummaryRepository.cs");
                // The column names of the IL query come out bracketed in the generated SELECT.
                Assert.Contains("\"SELECT [Address], [VehicleId], [Rent], [RentCurrencyDefinitionId]\"", repository);
            }
        }

        [Fact]
        public void IlTextParsesToThePreparedEntityTree()
        {
            using (var harness = new GrammarBuildHarness())
            {
                var gateway = new EntityParserGateway();
                gateway.Flush();

                // Parse takes the text directly and returns the node tree without writing any
                // output.
                var order = Assert.Single(gateway.Parse(OrderIl, harness.Settings).EntityDeclarationNodes);

                Assert.Equal("Shop.Sales.Order", order.EntityQualifiedNameNode.FullyQualifiedName);
                var lines = Assert.Single(order.EntityDeclarationBodyNode.ChildEntityListDeclarationNodes);
                Assert.Equal("Lines", lines.ListVariableName);
                // The child body holds a variable Order flagged as the reference to its parent,
                // although the IL declares none.
                Assert.Contains(lines.EntityDeclarationBodyNode.VariableDeclarationNodes, variable => variable.VariableName == "Order" && variable.IsReferenceToTheParentEntity);
            }
        }

        [Fact]
        public void SyntaxErrorIsReportedAtItsLine()
        {
            using (var harness = new GrammarBuildHarness())
            {
                harness.WriteIl("Shop_Entity.eil", "Entity Shop.Sales.Order\nText Name = 5\nEndEntity\n");

                Assert.False(Run(harness));
                var error = Assert.Single(harness.Errors);
                Assert.EndsWith("Shop_Entity.eil", error.File);
                // Text Name = 5 fails on the second line, and line numbers count from 0, so the
                // error reports 1.
                Assert.Equal(1, error.LineNumber);
            }
        }

        [Fact]
        public void FailingFileIsReportedAndTheOthersStillGenerate()
        {
            using (var harness = new GrammarBuildHarness())
            {
                // Two entity lists under one member name clash when their link tables are built.
                harness.WriteIl("Bad_Entity.eil", "Entity Shop.Sales.Depot\nEntityList<Shop.Sales.Garage> Items\nEntityList<Shop.Sales.Garage> Items\nEndEntity\n");
                harness.WriteIl("Good_Entity.eil", "Entity Shop.Sales.Garage\nText Address\nEndEntity\n");

                Assert.False(Run(harness));
                var error = Assert.Single(harness.Errors);
                Assert.EndsWith("Bad_Entity.eil", error.File);
                // The clash comes from building link tables, not from a line of text, so the error
                // carries -1 as its line.
                Assert.Equal(-1, error.LineNumber);
                // Good_Entity.eil still generates its Garage model despite the other file failing.
                Assert.Contains("public string Address { get; set; }", harness.Output("/Shop/Model/Garage.cs"));
            }
        }
    }
}
