/*
 * Represents one row of the deployment history table in the default schema and moves it to and
 * from the database through SqlUtility. Load returns every row, LoadLastVersion returns the row
 * with the highest Version or null, and Store inserts the current instance. The SQL text is built
 * with CodeWriter. Columns are read back by position, so the SELECT column order must match the
 * indexes used in PopulateFields. EntityIl is stored as binary and ProvidedQualifiedNames as
 * XML-serialized text.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VelroLor.DataMaintenance.Database;
using VelroLor.Framework.CodeWriters;
using VelroLor.Framework.DataStructures;
using VelroLor.Framework.Serialization;
using System;

namespace VelroLor.DataMaintenance
{
    public class DbDeployment
    {
        #region Properties
        public string DataChangeId { get; set; }

        public int Version { get; set; }

        public string ProjectName { get; set; }

        public string EntityIl { get; set; }

        public bool HasSecurity { get; set; }

        public List<string> ProvidedQualifiedNames { get; set; }

        public string TargetDatabaseName { get; set; }

        public DateTime DeploymentDate { get; set; }

        /// <summary>
        /// Placed inside square brackets together with the default schema name in all three SQL
        /// statements.
        /// </summary>
        public static string TableName => "__@DeploymentHistory";
        #endregion

        #region Methods
        public static List<DbDeployment> Load(DatabaseInfo databaseInfo)
        {
            var sql = BuildLoadSql();
            var dataTable = SqlUtility.ExecuteSqlQuery(databaseInfo.ConnectionString, sql, databaseInfo.CommandTimeout);

            var deployments = new List<DbDeployment>();
            if (dataTable != null)
            {
                // A null DataTable gives an empty list, not null.
                deployments.AddRange(dataTable.Rows.Cast<DataRow>().Select(row => PopulateFields(row)));            
            }

            return deployments;
        }

        public static DbDeployment LoadLastVersion(DatabaseInfo databaseInfo)
        {
            var sql = BuildLoadLastVersionSql();
            var dataTable = SqlUtility.ExecuteSqlQuery(databaseInfo.ConnectionString, sql, databaseInfo.CommandTimeout);

            DbDeployment deployment = null;
            // Returns null when the query yields no table or no rows, for example before any
            // deployment has been stored.
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                deployment = PopulateFields(dataTable.Rows[0]);
            }

            return deployment;
        }

        public void Store(DatabaseInfo databaseInfo)
        {
            var sql = BuildStoreSql();
            // Parameter names come from nameof, so they match the @-placeholders in BuildStoreSql
            // only while the property names stay unchanged. TargetDatabaseName has no parameter
            // and is never written by Store.
            var parameters = new List<DatabaseValue>
            {
                new DatabaseValue(nameof(DataChangeId), DatabaseValueType.Text, DataChangeId),
                new DatabaseValue(nameof(Version), DatabaseValueType.Integer, Version),
                new DatabaseValue(nameof(ProjectName), DatabaseValueType.Text, ProjectName),
                new DatabaseValue(nameof(EntityIl), DatabaseValueType.Binary, EntityIl.From()),
                new DatabaseValue(nameof(HasSecurity), DatabaseValueType.Integer, HasSecurity),
                new DatabaseValue(nameof(ProvidedQualifiedNames), DatabaseValueType.Text, SerializationHelper.XmlSerialize(ProvidedQualifiedNames)),
                new DatabaseValue(nameof(DeploymentDate), DatabaseValueType.Date, DeploymentDate)
            };

            SqlUtility.ExecuteSqlCommand(databaseInfo.ConnectionString, sql, parameters, databaseInfo.CommandTimeout);
        }

        private static string BuildLoadSql()
        {
            using (var sql = new CodeWriter())
            {
                sql.BeginIndent(2);
                // This column order fixes the indexes read in PopulateFields, running from 0 for
                // DataChangeId to 7 for DeploymentDate.
                sql.Write("SELECT [DataChangeId], [Version], [ProjectName], [EntityIl], [HasSecurity], [ProvidedQualifiedNames], [TargetDatabase], [DeploymentDate]");
                sql.BeginIndent(2);
                sql.Write("FROM [{0}].[{1}]", DatabaseInfo.DefaultSchemaName, TableName);
                sql.EndIndent();
                sql.EndIndent();

                return sql.ToString();
            }
        }

        private static string BuildLoadLastVersionSql()
        {
            using (var sql = new CodeWriter())
            {
                sql.BeginIndent(2);
                // TOP 1 combined with ORDER BY [Version] DESC selects the highest version. The
                // query does not define which row wins when two rows share a version.
                sql.Write("SELECT TOP 1 [DataChangeId], [Version], [ProjectName], [EntityIl], [HasSecurity], [ProvidedQualifiedNames], [TargetDatabase], [DeploymentDate]");
                sql.BeginIndent(2);
                sql.Write("FROM [{0}].[{1}]", DatabaseInfo.DefaultSchemaName, TableName);
                sql.EndIndent();
                sql.EndIndent();
                sql.Write("ORDER BY [Version] DESC");

                return sql.ToString();
            }
        }

        private static string BuildStoreSql()
        {
            using (var sql = new CodeWriter())
            {
                sql.WriteLine("INSERT [{0}].[{1}]", DatabaseInfo.DefaultSchemaName, TableName);
                sql.BeginIndent(7);
                sql.WriteLine("([DataChangeId], [Version], [ProjectName], [EntityIl], [HasSecurity], [ProvidedQualifiedNames], [DeploymentDate])");
                sql.EndIndent();
                // The placeholders pair up by name with the DatabaseValue list built in Store.
                sql.WriteLine("VALUES (@DataChangeId, @Version, @ProjectName, @EntityIl, @HasSecurity, @ProvidedQualifiedNames, @DeploymentDate)");

                return sql.ToString();
            }
        }

        private static DbDeployment PopulateFields(DataRow dataRow)
        {
            return new DbDeployment
            {
                DataChangeId = (string)dataRow[0],
                Version = (int)dataRow[1],
                ProjectName = (string)dataRow[2],
                EntityIl = ((byte[])dataRow[3]).ToText(),
                HasSecurity = (bool)dataRow[4],
                ProvidedQualifiedNames = SerializationHelper.XmlDeserialize<List<string>>((string)dataRow[5]),
                TargetDatabaseName = dataRow[6] as string,
                DeploymentDate = (DateTime)dataRow[7]
            };
        }
        #endregion
    }
}
