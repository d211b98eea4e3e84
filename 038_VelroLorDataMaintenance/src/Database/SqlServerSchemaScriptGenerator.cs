/*
 * Builds the sectioned SQL deployment script for one database and supplies the static T-SQL
 * fragments it is assembled from. Generate starts the script with a GO section. When schema text
 * is given, it adds drop, create and snapshot sections for a first deployment, then one section
 * holding the schema text up to the migration-history statement, the ObjectId indexes and the
 * deployment history table. Stored procedures that are missing or differ from the live database
 * come next, each in its own section. The migration-history data cut from the schema text always
 * closes the script. One CodeWriter is reused across sections, and BeginSection clears it before
 * each one.
 */
using VelroLor.DataMaintenance.Interface;
using VelroLor.Framework.CodeWriters;
using VelroLor.Framework.Text;
using System;
using System.Collections.Generic;
using System.Data;

namespace VelroLor.DataMaintenance.Database
{
    public class SqlServerSchemaScriptGenerator : SqlServerScriptGenerator
    {
        private readonly DatabaseInfo _databaseInfo;

        public SqlServerSchemaScriptGenerator(DatabaseInfo databaseInfo)
        {
            _databaseInfo = databaseInfo;
        }

        /// <summary>
        /// When scriptText is not empty, it must contain the migration-history marker that dbExists
        /// selects. An empty scriptText skips every schema section and leaves migrationData empty,
        /// so the result is the GO section, any procedure sections and an empty final section. A
        /// currentDeploymentVersion of 0 marks a first deployment, which recreates the database
        /// from scratch.
        /// </summary>
        public SectionedText Generate(string scriptText, IEnumerable<string> tableNames, Dictionary<string, string> storedProcedures, bool dbExists, int currentDeploymentVersion)
        {
            using (var writer = new CodeWriter())
            {
                var script = new SectionedText(GenerateGoSql());
                var migrationData = string.Empty;

                if (!string.IsNullOrEmpty(scriptText))
                {
                    if (currentDeploymentVersion == 0)
                    {
                        // A first deployment drops any existing database of this name, recreates
                        // it and enables snapshot isolation, each step in a section of its own.
                        BeginSection(writer);
                        // The drop runs from master because SQL Server cannot drop the database a
                        // session is using.
                        writer.WriteLine(GenerateUseSql(DatabaseInfo.MasterDatabaseName));
                        writer.WriteLine(GenerateDropDatabaseSql(_databaseInfo.DatabaseName));
                        EndSection();
                        script.AddSection(writer.ToString());

                        BeginSection(writer);
                        writer.WriteLine(GenerateCreateDatabaseSql(_databaseInfo.DatabaseName));
                        EndSection();
                        script.AddSection(writer.ToString());

                        BeginSection(writer);
                        writer.WriteLine(GenerateTurnSnapshotOnSql(_databaseInfo.DatabaseName));
                        EndSection();
                        script.AddSection(writer.ToString());
                    }

                    BeginSection(writer);
                    writer.WriteLine(GenerateUseSql(_databaseInfo.DatabaseName));
                    // The marker splits scriptText. On an existing database the migration-history
                    // table is already there, so the split is at its INSERT; otherwise it is at
                    // its CREATE TABLE. Text before the marker goes into this section, while the
                    // marker and everything after it are kept as migrationData for the last
                    // section.
                    var migrationHistoryQualifiedtableName = string.Format("[{0}].[{1}]", DatabaseInfo.DefaultSchemaName, "__MigrationHistory");
                    var insertTableSql = dbExists ? "INSERT " + migrationHistoryQualifiedtableName : "CREATE TABLE " + migrationHistoryQualifiedtableName;
                    var tableIndex = scriptText.IndexOf(insertTableSql, StringComparison.InvariantCulture);
                    // If the marker is missing, IndexOf returns -1 and Substring throws
                    // ArgumentOutOfRangeException.
                    migrationData = scriptText.Substring(tableIndex);
                    writer.Write(scriptText.Substring(0, tableIndex));
                    writer.WriteLine();
                    // Each index statement checks that the table and its ObjectId column exist, so
                    // a table without that column gets no index.
                    GenerateCreateIndexForObjectIdScript(writer, tableNames);
                    writer.WriteLine(BuildComment("Create DeploymentHistory table."));
                    writer.WriteLine(GenerateCreateDeploymentHistoryTableSql());
                    EndSection();
                    script.AddSection(writer.ToString());
                }

                // Procedure sections sit between the schema section and the migration data. They
                // are decided against the live database only when dbExists is true.
                GenerateModifyStoredProceduresScript(script, dbExists, storedProcedures);
                BeginSection(writer);
                // When scriptText was empty, this final section holds an empty string but is still
                // added.
                writer.Write(migrationData);
                EndSection();
                script.AddSection(writer.ToString());
                return script;
            }
        }

        /// <summary>
        /// Each table name goes unchanged into OBJECT_ID and the ON clause, so it must be a form
        /// both accept, such as [dbo].[Order]. Each fragment ends its own lines, and one blank line
        /// follows the whole list.
        /// </summary>
        private static void GenerateCreateIndexForObjectIdScript(CodeWriter writer, IEnumerable<string> tableNames)
        {
            const string columnName = "ObjectId";
            foreach (var tableName in tableNames)
            {
                writer.Write(GenerateCreateIndexSql(tableName, columnName));
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Each entry maps a procedure name to a body without the leading CREATE PROCEDURE or ALTER
        /// PROCEDURE, because the command and PROCEDURE are prefixed here. For example, a changed
        /// body of [dbo].[GetOrders] AS SELECT 1 becomes ALTER PROCEDURE [dbo].[GetOrders] AS
        /// SELECT 1. A procedure whose stored definition matches produces no section.
        /// </summary>
        private void GenerateModifyStoredProceduresScript(SectionedText script, bool dbExists, Dictionary<string, string> storedProcedures)
        {
            using (var writer = new CodeWriter())
            {
                foreach (var storedProcedure in storedProcedures)
                {
                    var storedProcedureName = storedProcedure.Key;
                    var storedProcedureBody = storedProcedure.Value;

                    DataTable dt = null;
                    if (dbExists) //We only execute it if the db exists.
                    {
                        string storedProcTextSql = GenerateSelectStoredProcedureDefinitionSql(storedProcedureName);
                        dt = SqlUtility.ExecuteSqlQuery(_databaseInfo.ConnectionString, storedProcTextSql, _databaseInfo.CommandTimeout);
                    }

                    var command = (string)null;
                    // With no database there is nothing to compare against: dt stays null and the
                    // procedure is created, as it is when the lookup returns no row.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        command = "CREATE";
                    }
                    else if (((string)dt.Rows[0][0]).Trim(new char[] { '\r', '\n' }).RemoveFirst("CREATE PROCEDURE ") != storedProcedureBody)
                    {
                        // The stored definition is compared after trimming carriage returns and
                        // line feeds from both ends and passing it through RemoveFirst with the
                        // CREATE PROCEDURE prefix. The comparison is ordinal, so any difference in
                        // text, whitespace or letter case leads to an ALTER.
                        command = "ALTER";
                    }

                    // command stays null when the definitions match, which skips the procedure.
                    if (!string.IsNullOrEmpty(command))
                    {
                        var storedProcedureDefinition = string.Format("{0} PROCEDURE {1}", command, storedProcedureBody);

                        // Each procedure gets its own section, built in this method's own writer
                        // rather than Generate's.
                        BeginSection(writer);
                        writer.WriteLine(GenerateCreateStoredProcedureSql(storedProcedureDefinition));
                        EndSection();
                        
                        script.AddSection(writer.ToString());
                    }
                }
            }
        }

        public static string GenerateUseSql(string databaseName)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("USE [{0}]", databaseName);
                writer.WriteLine();
                return writer.ToString();
            }
        }

        /// <summary>
        /// The IF EXISTS guard lets the script run whether or not the database is present.
        /// </summary>
        public static string GenerateDropDatabaseSql(string databaseName)
        {
            using (var writer = new CodeWriter())
            {
                writer.Write("IF EXISTS (");
                GenerateSelectDatabaseTableSql(writer, databaseName);
                writer.WriteLine(") BEGIN");
                writer.BeginIndent();
                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other sessions,
                // so open connections do not block DROP DATABASE.
                writer.WriteLine("ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", databaseName);
                writer.WriteLine("DROP DATABASE [{0}]", databaseName);
                writer.EndIndent();
                writer.WriteLine("END");
                writer.WriteLine();
                return writer.ToString();
            }
        }

        public static string GenerateDropAzureDatabaseSql(string databaseName)
        {
            using (var writer = new CodeWriter())
            {
                writer.Write("DROP DATABASE IF EXISTS[{0}]", databaseName);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes the text unchanged, so the caller must supply the whole CREATE or ALTER PROCEDURE
        /// statement.
        /// </summary>
        public static string GenerateCreateStoredProcedureSql(string storedProcedureBody)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine(storedProcedureBody);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The NOT EXISTS guard keeps a rerun from failing when the database already exists.
        /// </summary>
        public static string GenerateCreateDatabaseSql(string databaseName)
        {
            using (var writer = new CodeWriter())
            {
                writer.Write("IF NOT EXISTS (");
                GenerateSelectDatabaseTableSql(writer, databaseName);
                writer.WriteLine(") BEGIN");
                writer.BeginIndent();
                writer.WriteLine("CREATE DATABASE [{0}]", databaseName);
                writer.EndIndent();
                writer.WriteLine("END");
                writer.WriteLine();
                return writer.ToString();
            }
        }

        /// <summary>
        /// The index is always named IX_ plus the column, so every table gets an index named
        /// IX_ObjectId; SQL Server only requires index names to be unique within a table. The index
        /// is created only when no index of that name exists on the table and the column is
        /// present. Because it is UNIQUE, creation fails if the column holds duplicate values.
        /// </summary>
        public static string GenerateCreateIndexSql(string tableName, string columnName)
        {
            using (var writer = new CodeWriter())
            {
                var indexName = string.Format("IX_{0}", columnName);
                writer.WriteLine(BuildComment(string.Format("Create Index {1} for table {0}", tableName, indexName)));
                writer.WriteLine("IF NOT EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'{0}') AND name = N'{1}')", tableName, indexName);
                writer.BeginIndent(3);
                writer.WriteLine("   AND EXISTS (SELECT * FROM sys.columns WHERE name = N'{1}' and object_id = OBJECT_ID(N'{0}'))", tableName, columnName);
                writer.EndIndent();
                writer.BeginIndent();
                writer.WriteLine("CREATE UNIQUE NONCLUSTERED INDEX {2} ON {0} ([{1}])", tableName, columnName, indexName);
                writer.EndIndent();
                return writer.ToString();
            }
        }

        /// <summary>
        /// Updates the property when the table already has one of that name and adds it otherwise,
        /// so running the statement twice still leaves a single property. Only the value has its
        /// single quotes doubled; the schema, table and property names are inserted as given.
        /// </summary>
        public static string GenerateAddExtendedPropertySql(string schemaName, string tableName, string propertyName, string propertyValue)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("IF EXISTS (SELECT * FROM SYS.EXTENDED_PROPERTIES WHERE [major_id] = OBJECT_ID(N'{0}.{1}') AND [name] = N'{2}')", schemaName, tableName, propertyName);
                writer.BeginIndent(3);
                writer.WriteLine("EXEC sys.sp_updateextendedproperty @name=N'{0}', @value=N'{1}', @level0type=N'SCHEMA', @level0name=N'{2}', @level1type=N'TABLE', @level1name=N'{3}'", propertyName, EscapeText(propertyValue), schemaName, tableName);
                writer.EndIndent();
                writer.WriteLine("ELSE");
                writer.BeginIndent(3);
                writer.WriteLine("EXEC sys.sp_addextendedproperty @name=N'{0}', @value=N'{1}', @level0type=N'SCHEMA',@level0name=N'{2}', @level1type=N'TABLE', @level1name=N'{3}'", propertyName, EscapeText(propertyValue), schemaName, tableName);
                writer.EndIndent();
                return writer.ToString();
            }
        }

        public static string GenerateGoSql()
        {
            //Use new CodeWriter() than writer so that the first section stay the same se the script file is always the same
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("GO");
                writer.WriteLine();
                return writer.ToString();
            }
        }

        /// <summary>
        /// The procedure is looked up in the dbo schema only, with single quotes in the name
        /// doubled. The query returns no row when no such module exists.
        /// </summary>
        public static string GenerateSelectStoredProcedureDefinitionSql(string storedProcedureName)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("SELECT definition");
                writer.WriteLine("  FROM sys.sql_modules");
                writer.WriteLine(" WHERE [object_id] = OBJECT_ID('[dbo].[{0}]')", storedProcedureName == null ? null : EscapeText(storedProcedureName));
                return writer.ToString();
            }
        }

        /// <summary>
        /// Turns on both snapshot isolation and read committed snapshot. Generate emits this only
        /// for a first deployment, right after the database is created.
        /// </summary>
        public static string GenerateTurnSnapshotOnSql(string databaseName)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("ALTER DATABASE [{0}] SET ALLOW_SNAPSHOT_ISOLATION ON", databaseName);
                writer.WriteLine("ALTER DATABASE [{0}] SET READ_COMMITTED_SNAPSHOT ON", databaseName);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The table is created only if absent, so an existing deployment history is kept on every
        /// run. Its clustered primary key spans Id and Version.
        /// </summary>
        internal static string GenerateCreateDeploymentHistoryTableSql()
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[{0}].[{1}]')) BEGIN", DatabaseInfo.DefaultSchemaName, DbDeployment.TableName);
                writer.BeginIndent();
                writer.WriteLine("CREATE TABLE [{0}].[{1}] (", DatabaseInfo.DefaultSchemaName, DbDeployment.TableName);
                writer.BeginIndent();
                writer.WriteLine("[Id] [int] IDENTITY(1,1) NOT NULL,");
                writer.WriteLine("[DataChangeId] [nvarchar](40) NOT NULL,");
                writer.WriteLine("[Version] [int] NOT NULL,");
                writer.WriteLine("[ProjectName] [nvarchar](max) NOT NULL,");
                writer.WriteLine("[EntityIl] [varbinary](max) NOT NULL,");
                writer.WriteLine("[HasSecurity] [bit] NOT NULL,");
                writer.WriteLine("[ProvidedQualifiedNames] [nvarchar](max) NOT NULL,");
                writer.WriteLine("[TargetDatabase] [nvarchar](max) NULL,");
                writer.WriteLine("[DeploymentDate] [datetime] NOT NULL");
                writer.EndIndent();
                writer.BeginIndent(1);
                writer.WriteLine("CONSTRAINT [PK_{0}.{1}] PRIMARY KEY CLUSTERED", DatabaseInfo.DefaultSchemaName, DbDeployment.TableName);
                writer.WriteLine("(");
                writer.BeginIndent();
                writer.WriteLine("[Id] ASC,");
                writer.WriteLine("[Version] ASC");
                writer.EndIndent();
                writer.WriteLine(")");
                writer.EndIndent();
                writer.WriteLine(") ON [PRIMARY]");
                writer.EndIndent();
                writer.WriteLine("END");
                return writer.ToString();
            }
        }

        /// <summary>
        /// Each row in columnDataRows supplies COLUMN_NAME, DATA_TYPE and IS_NULLABLE. It also
        /// supplies CHARACTER_MAXIMUM_LENGTH for nvarchar and DATETIME_PRECISION for
        /// datetimeoffset. indexColumnDataRows supplies the COLUMN_NAME of each key column, in key
        /// order.
        /// </summary>
        internal static string GenerateCreateViewCacheTableSql(string schemaName, string tableName, IEnumerable<DataRow> columnDataRows, IEnumerable<DataRow> indexColumnDataRows)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("IF NOT EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[{0}].[{1}]')) BEGIN", schemaName, tableName);
                writer.BeginIndent();
                writer.WriteLine("CREATE TABLE [{0}].[{1}] (", schemaName, tableName);
                writer.BeginIndent();
                foreach (var dataRow in columnDataRows)
                {
                    var columnDataType = (string)dataRow["DATA_TYPE"];
                    writer.Write("[{0}] [{1}]", dataRow["COLUMN_NAME"], columnDataType);
                    // Only nvarchar and datetimeoffset get a size; every other type is written
                    // without one. An nvarchar length of -1 becomes max, so -1 yields
                    // [nvarchar](max), while 50 yields [nvarchar](50).
                    switch (columnDataType)
                    {
                        case "nvarchar":
                            var maxLength = dataRow["CHARACTER_MAXIMUM_LENGTH"].ToString();
                            if (maxLength == "-1")
                            {
                                maxLength = "max";
                            }
                            writer.Write("({0})", maxLength);
                            break;
                        case "datetimeoffset":
                            // DATETIME_PRECISION is cast to Int16, so the field must hold a short.
                            writer.Write("({0})", (Int16)dataRow["DATETIME_PRECISION"]);
                            break;
                    }
                    // A nullable column gets an empty word before NULL, and any other column gets
                    // NOT NULL. Every column line ends with a comma, which the PRIMARY KEY clause
                    // that follows depends on.
                    writer.WriteLine(" {0} NULL,", (string)dataRow["IS_NULLABLE"] == "YES" ? string.Empty : "NOT");
                }
                writer.EndIndent();

                writer.BeginIndent(1);
                writer.WriteLine("PRIMARY KEY CLUSTERED");
                writer.WriteLine("(");
                writer.BeginIndent();
                // Key columns are written through WriteSeparated with the comma-and-newline
                // separator given to BeginRepeat, so [Id] ASC and [Version] ASC appear on separate
                // lines.
                writer.BeginRepeat("," + Environment.NewLine);
                foreach (var indexColumnDataRow in indexColumnDataRows)
                {
                    writer.WriteSeparated("[{0}] ASC", (string)indexColumnDataRow["COLUMN_NAME"]);
                }
                writer.EndRepeat();
                writer.WriteLine();
                writer.EndIndent();
                writer.WriteLine(")");
                writer.EndIndent();
                writer.WriteLine(") ON [PRIMARY]");
                writer.EndIndent();
                writer.WriteLine("END");
                return writer.ToString();
            }
        }

        /// <summary>
        /// Replaces the cache contents with one DELETE of the whole table, then one INSERT per row.
        /// The INSERTs have no column list, so each row's items must be in the table's column
        /// order.
        /// </summary>
        internal static string GenerateUpdateViewCacheSql(string schemaName, string tableName, DataRowCollection dataRows)
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("DELETE [{0}].[{1}]", schemaName, tableName);
                writer.WriteLine();
                foreach (DataRow dataRow in dataRows)
                {
                    writer.WriteLine("INSERT [{0}].[{1}]", schemaName, tableName);
                    writer.Write("VALUES (");
                    writer.BeginRepeat(", ");
                    // For a row holding 5, O'Brien and DBNull, the values come out as '5',
                    // 'O''Brien', NULL.
                    for (int i = 0; i < dataRow.ItemArray.Length; i++)
                    {
                        // Every non-null value is inserted as a quoted string, a date in ISO 8601
                        // form, and left to SQL Server's implicit conversion. DBNull renders as NULL.
                        writer.WriteSeparated("{0}", dataRow.IsNull(i) ? "NULL" : dataRow[i] is DateTime ? AdornValue(DatabaseValueType.Date, dataRow[i]) : "'" + EscapeText(dataRow[i].ToString()) + "'");
                    }
                    writer.EndRepeat();
                    writer.WriteLine(")");
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// Generate reuses one writer, so clearing it here keeps each section free of text from
        /// earlier sections.
        /// </summary>
        private static void BeginSection(CodeWriter writer)
        {
            writer.Clear();
        }

        /// <summary>
        /// Does nothing; the caller takes a section's text with writer.ToString().
        /// </summary>
        private static void EndSection(){}
    }
}
