/*
 * Tests for the data-maintenance tooling: the identifier map file, building entity tables from
 * entity definition text, and writing seed scripts to disk with no database server. They also
 * cover how a loaded row turns a relation column into a row of the referenced table, and how a
 * failed SQL call is reported. FolderFileControl takes the place of source control: every check
 * succeeds, and data and scripts go to subfolders of a fresh temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using VelroLor.DataMaintenance;
using VelroLor.DataMaintenance.Database;
using VelroLor.DataMaintenance.Interface;
using Xunit;

namespace Runtime.Tests
{
    public class DataMaintenanceTests
    {
        /// <summary>
        /// Entity definition text: Order with a text CustomerName, a nullable integer Quantity (the
        /// trailing ? marks nullability), and a child list of OrderLine entries that each hold a
        /// text Product.
        /// </summary>
        private const string OrderIl = "Entity Shop.Sales.Order\n// EntityDescription: A customer order\nText                CustomerName\nInteger?            Quantity\nChildEntityList<Shop.Sales.OrderLine> Lines\nText                Product\nEndChildEntityList\nEndEntity\n";

        private static string CreateFolder()
        {
            // Each call returns a new, uniquely named temporary folder, so tests never see each
            // other's files; the folders are not deleted afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "dmu" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void IdentifierMapKeepsClientAndObjectIdsInItsFile()
        {
            var folder = CreateFolder();
            var mapFilePath = Path.Combine(folder, "Identifier.map");
            // Current is a shared instance, and each Load replaces its content, so every Load
            // below resets what the service knows.
            var service = IdentifierMapService.Current;
            service.Load(mapFilePath);
            var objectId = service.AcquireObjectId("client-1");
            // Saving writes the pairing just acquired, so it can be read back from the file after
            // the next load.
            service.Save(mapFilePath);

            // Loading a path that does not exist leaves an empty map, so the client id acquired
            // above is no longer known.
            service.Load(Path.Combine(folder, "missing.map"));
            Assert.False(service.ContainsClientId("client-1"));

            service.Load(mapFilePath);
            // After reloading the saved file, the same client id maps back to the same object id
            // instead of getting a new one.
            Assert.Equal(objectId, service.AcquireObjectId("client-1"));
            Assert.Equal("client-1", service.GetClientId(objectId));
            // An object id that is not in the map raises an exception instead of returning null.
            Assert.Throws<ApplicationException>(() => service.GetClientId("unknown"));
        }

        [Fact]
        public void SeedScriptIsWrittenFromTheEntityIlWithoutAServer()
        {
            var folder = CreateFolder();
            // The migration is set up wholly in memory; no connection string is given, so every
            // step below runs without a server.
            var migration = new Migration(new FolderFileControl(folder)) { ProjectName = "Shop", EntityIl = OrderIl, ProvidedQualifiedNames = new Collection<string> { "Renravel.Security.User" } };
            // The table is named by schema and entity, which is why the script must contain
            // [ShopSales].[Order]; column types and nullability follow the definition text.
            var orderTable = migration.CreateEntityTable("ShopSales", "Order");
            Assert.Equal(ColumnDataType.Text, orderTable.Columns["CustomerName"].DataType);
            Assert.True(orderTable.Columns["Quantity"].IsNullable);
            Assert.Equal(RelationType.ChildList, orderTable.Columns["Lines"].RelationType);

            var row = orderTable.NewRow("order-1");
            row["CustomerName"] = "Ada";
            row["Quantity"] = 3;
            // The row takes part in the update as an insert only once its operation is set.
            row.Operation = RowOperation.Insert;
            migration.AddEntityUpdate(row);
            migration.GenerateUpdateDatabaseSeedScript(3);

            // Single requires exactly one .dcx script in the Scripts folder produced by
            // FolderFileControl.
            var script = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Scripts"), "*.dcx").Single());
            Assert.Contains("[ShopSales].[Order]", script);
            // Text values are written as N-prefixed Unicode literals.
            Assert.Contains("N'Ada'", script);
            // Writing the script also saves the identifier map into the data folder.
            Assert.True(File.Exists(Path.Combine(folder, "Data", "Identifier.map")));
        }

        [Fact]
        public void SeedScriptWritesADecimalWithAPointUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // de-DE formats 1.5 as 1,5, so finding 1.5 in the script shows the decimal is written
            // with a point regardless of culture; the finally block restores the culture for later
            // tests on this thread.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var folder = CreateFolder();
                var migration = new Migration(new FolderFileControl(folder)) { ProjectName = "Shop", EntityIl = "Entity Shop.Sales.Product\nDecimal             Price\nEndEntity\n", ProvidedQualifiedNames = new Collection<string> { "Renravel.Security.User" } };
                var row = migration.CreateEntityTable("ShopSales", "Product").NewRow("product-1");
                row["Price"] = 1.5m;
                row.Operation = RowOperation.Insert;
                migration.AddEntityUpdate(row);
                migration.GenerateUpdateDatabaseSeedScript(3);

                Assert.Contains("1.5", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Scripts"), "*.dcx").Single()));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoadedRowHoldsAnEntityRelationAsARowOfTheReferencedTable()
        {
            // Order has a Customer property typed by the other entity, which gives it a relation
            // column rather than a plain value.
            var migration = new Migration(new FolderFileControl(CreateFolder())) { ProjectName = "Shop", EntityIl = "Entity Shop.Sales.Customer\nText Name\nEndEntity\nEntity Shop.Sales.Order\nShop.Sales.Customer Customer\nEndEntity\n", ProvidedQualifiedNames = new Collection<string> { "Renravel.Security.User" } };
            var orderTable = migration.CreateEntityTable("ShopSales", "Order");
            // The DataTable mimics a stored row: the standard columns, plus CustomerId, the
            // relation name followed by Id, holding the referenced key 7.
            var data = new DataTable();
            data.Columns.Add("Id", typeof(int));
            data.Columns.Add("ObjectId");
            data.Columns.Add("EventRegistration");
            data.Columns.Add("TimeStamp");
            data.Columns.Add("CustomerId", typeof(int));
            data.Rows.Add(1, null, null, null, 7);
            // EntityRow's non-public constructor that builds a row from a DataRow is reached
            // through reflection.
            var loadRow = typeof(EntityRow).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(DataRow), typeof(EntityTable) }, null);

            // Indexing by the relation name yields an EntityRow of the Customer table, not the raw
            // key.
            var customer = (EntityRow)((EntityRow)loadRow.Invoke(new object[] { data.Rows[0], orderTable }))["Customer"];

            Assert.Equal(7, customer["Id"]);
        }

        [Fact]
        public void UnreachableServerIsReportedAsAFailedQuery()
        {
            // Port 1 on the loopback address, with a one-second connect timeout, makes the
            // connection fail quickly.
            var connectionString = SqlUtility.BuildConnectionString("127.0.0.1,1", "Shop", "sa", "x", false, DeploymentType.Local) + ";Connect Timeout=1";

            // The SqlException is wrapped in an ApplicationException carrying a fixed message.
            var error = Assert.Throws<ApplicationException>(() => SqlUtility.ExecuteSqlQuery(connectionString, "SELECT 1", null));
            Assert.Equal("SQL query execution failed.", error.Message);
            Assert.IsType<SqlException>(error.InnerException);
        }

        /// <summary>
        /// Stands in for source control: every check-in, check-out and version query reports
        /// success, and undo does nothing.
        /// </summary>
        private class FolderFileControl : IFileControl
        {
            private readonly string _folder;

            public FolderFileControl(string folder) => _folder = folder;

            public bool IsLatestVersion(string path) => true;
            public bool GetLatestVersion(string path) => true;
            public bool IsCheckOutAllowed(string path) => true;
            public bool CheckIn(string path) => true;
            public bool CheckIn(IEnumerable<string> filePaths, string comment = "") => true;
            public bool CheckOut(string path) => true;
            public bool Delete(string path) => true;
            public void Undo(string path) { }
            public void Undo(IEnumerable<string> filePaths) { }
            public string GetDataFolderPath() => Path.Combine(_folder, "Data");
            public string GetScriptFolderPath() => Path.Combine(_folder, "Scripts");
        }
    }
}
