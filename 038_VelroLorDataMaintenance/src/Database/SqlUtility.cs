/*
 * Builds SQL Server connection strings and runs ADO.NET queries, non-query commands, transactional
 * command batches and metadata (GetSchema) lookups. Every call opens its own SqlConnection from
 * the given connection string and closes it before returning, so the class keeps no state and its
 * methods need no particular calling order. Any failure is rethrown as an ApplicationException
 * that carries the original exception as InnerException. Named parameters pass through
 * PopulateParameters, which turns DatabaseValue items into @-prefixed SqlParameters. The nested
 * Schema class maps typed restriction arguments onto GetSchema metadata collections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VelroLor.Framework.DataStructures;

namespace VelroLor.DataMaintenance.Database
{
    public static class SqlUtility
    {
        /// <summary>
        /// Only DeploymentType.MicrosoftAzure selects the encrypted TCP format on port 1433, which
        /// always uses SQL credentials and ignores windowsAuthentication. A null deploymentType and
        /// every other value, including Test and Production, fall through to the data source
        /// formats. For example, serverName "db1", databaseName "Main", windowsAuthentication true
        /// and Local give "data source=db1;initial catalog=Main;Integrated
        /// Security=SSPI;multipleActiveResultSets=True", with userId and password dropped.
        /// </summary>
        public static string BuildConnectionString(string serverName, string databaseName, string userId, string password, bool windowsAuthentication, DeploymentType? deploymentType)
        {
            if (deploymentType != null)
                if (deploymentType == DeploymentType.MicrosoftAzure)
                    return String.Format(@"Server=tcp:{0},1433;Initial Catalog={1};Persist Security Info=False;User ID={2};Password={3};MultipleActiveResultSets=False;Encrypt=True;TrustServerCertificate=False;Connection Timeout=30;",
                                                                                    serverName, databaseName, userId, password);
            // The two non-Azure formats enable multiple active result sets, whereas the Azure
            // format sets it to False.
            return
                windowsAuthentication
                    ? String.Format("data source={0};initial catalog={1};Integrated Security=SSPI;multipleActiveResultSets=True",
                                        serverName, databaseName)
                    : String.Format("data source={0};initial catalog={1};user id={2};password={3};multipleActiveResultSets=True",
                                        serverName, databaseName, userId, password);
        }

        /// <summary>
        /// The Execute Select SQL function
        /// </summary>
        public static DataTable ExecuteSqlQuery(string connectionString, string sqlText, int? timeout)
        {
            // Passes null as the parameter list, which PopulateParameters checks with
            // IsNullOrEmpty before it adds anything.
            return ExecuteSqlQuery(connectionString, sqlText, null, timeout);
        }

        /// <summary>
        /// The Execute SQL function.
        /// </summary>
        public static DataTable ExecuteSqlQuery(string connectionString, string sqlText, List<DatabaseValue> parameters, int? timeout)
        {
            // The whole result set is loaded into a detached DataTable, so the caller can still
            // read its rows after the connection is closed.
            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    var command = new SqlCommand(sqlText, connection);
                    // A null timeout leaves the SqlCommand default of 30 seconds in place.
                    if (timeout != null)
                        command.CommandTimeout = timeout.Value;
                    PopulateParameters(command, parameters);
                    connection.Open();
                    var table = new DataTable();
                    var reader = command.ExecuteReader();
                    table.Load(reader);
                    reader.Close();
                    // Returning from inside try still runs the finally block, so the connection is
                    // closed before the DataTable reaches the caller.
                    return table;
                }
                catch (Exception ex)
                {
                    // Every failure is wrapped with the same message, whether it comes from
                    // opening the connection, binding parameters, a timeout or the SQL itself, so
                    // callers must look at InnerException for the SqlException details.
                    throw new ApplicationException("SQL query execution failed.", ex);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// The Execute SQL command function.
        /// </summary>
        public static void ExecuteSqlCommand(string connectionString, string sqlText, int? timeout)
        {
            ExecuteSqlCommand(connectionString, sqlText, null, timeout);
        }

        /// <summary>
        /// The Execute SQL command function.
        /// </summary>
        public static void ExecuteSqlCommand(string connectionString, string sqlText, List<DatabaseValue> parameters, int? timeout)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                try
                {
                    // Unlike the query overload, a null timeout becomes 0 here, and for SqlCommand
                    // a CommandTimeout of 0 means no time limit, so the command can wait
                    // indefinitely.
                    var command = new SqlCommand(sqlText, connection) { CommandTimeout = timeout ?? 0 };
                    PopulateParameters(command, parameters);
                    connection.Open();
                    // The affected-row count that ExecuteNonQuery returns is discarded.
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("SQL command execution failed.", ex);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Batch command execution function
        /// </summary>
        public static void ExecuteSqlCommand(string connectionString, IEnumerable<string> sqlTexts, int? timeout)
        {
            // Runs each text in sequence on one connection within one transaction: either all of
            // them succeed and are committed together, or the first failure rolls back everything
            // run so far.
            using (var connection = new SqlConnection(connectionString))
            {
                SqlTransaction transaction = null;
                // index is the 1-based position of the statement being run, and it advances only
                // after a success. For example, with three texts where the second fails, index is
                // 2 and the message reads "command #2". It stays 1 if Open or BeginTransaction
                // fails, and it equals the count plus one if Commit fails.
                var index = 1;
                try
                {
                    connection.Open();
                    transaction = connection.BeginTransaction();
                    // A single SqlCommand is bound to the connection and the transaction and then
                    // reused, with only CommandText changing on each pass.
                    var command = new SqlCommand
                                    {
                                        Connection = connection,
                                        Transaction = transaction,
                                    };
                    if (timeout != null)
                        command.CommandTimeout = timeout.Value;
                    foreach (var text in sqlTexts)
                    {
                        command.CommandText = text;
                        try
                        {
                            command.ExecuteNonQuery();
                            index++;
                        }
                        catch (Exception ex)
                        {
                            // The outer catch wraps this exception a second time, so the original
                            // SqlException ends up two InnerException levels deep.
                            throw new ApplicationException("SQL command execution failed.", ex);
                        }
                    }
                    // With an empty sqlTexts, no statement runs and an empty transaction is
                    // committed.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // transaction is still null when Open or BeginTransaction threw, in which case
                    // there is nothing to roll back.
                    if (transaction != null)
                        transaction.Rollback();
                    throw new ApplicationException(String.Format("SQL command list execution failed (command #{0}).", index), ex);
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        private static void PopulateParameters(SqlCommand command, List<DatabaseValue> parameters)
        {
            // A null or empty list adds no parameters, so the SQL text runs exactly as written.
            if (parameters.IsNullOrEmpty()) return;
            foreach (var parameter in parameters)
            {
                // Leading and trailing square brackets are trimmed before the @ prefix is added,
                // so a name of "[Amount]" becomes "@Amount".
                var name = string.Format("@{0}", parameter.Name.Trim('[', ']'));
                // Binary values get an explicit VarBinary type. As in the branch below, a null
                // value is sent as DBNull.
                if (parameter.DataType == DatabaseValueType.Binary)
                {
                    var param = new SqlParameter(name, SqlDbType.VarBinary)
                                    {
                                        Value = parameter.Value ?? DBNull.Value
                                    };
                    command.Parameters.Add(param);
                }
                else
                {
                    // AddWithValue infers the SQL type from the CLR type of the value. DataType
                    // values other than Binary are therefore never consulted.
                    command.Parameters.AddWithValue(name, parameter.Value ?? DBNull.Value);
                }
            }
        }

        /// <summary>
        /// Each method forwards its arguments to GetSchema as restriction values in positional
        /// order for its collection. A null restriction places no filter on that position, so
        /// passing null everywhere returns the whole collection.
        /// </summary>
        public static class Schema
        {
            public static DataTable ExecuteUsersSchemaQuery(string connectionString, string userName)
            {
            // The Users collection takes a single restriction, the user name.
            return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Users, userName);
            }
            
            public static DataTable ExecuteDatabasesSchemaQuery(string connectionString, string databaseName)
            {
            return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Databases, databaseName);
            }
            
            public static DataTable ExecuteTablesSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName,
                                                             string tableType)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Tables, catalogName, schemaName, tableName, tableType);
            }

            public static DataTable ExecuteColumnsSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName, string columnName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Columns, catalogName, schemaName, tableName, columnName);
            }

            public static DataTable ExecuteStructuredTypeMembersSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName, string columnName)
            {
                // StructuredTypeMembers, ProcedureParameters, ColumnSetColumns and AllColumns are
                // passed as literal collection names rather than SqlClientMetaDataCollectionNames
                // constants.
                return ExecuteSchemaQuery(connectionString, "StructuredTypeMembers", catalogName, schemaName, tableName, columnName);
            }

            public static DataTable ExecuteViewsSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Views, catalogName, schemaName, tableName);
            }

            public static DataTable ExecuteViewColumnsSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName, string columnName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.ViewColumns, catalogName, schemaName, tableName, columnName);
            }

            public static DataTable ExecuteProcedureParametersSchemaQuery(string connectionString, string catalogName, string schemaName, string procedureName, string columnName)
            {
                return ExecuteSchemaQuery(connectionString, "ProcedureParameters", catalogName, schemaName, procedureName, columnName);
            }

            public static DataTable ExecuteProceduresSchemaQuery(string connectionString, string catalogName, string schemaName, string procedureName, string procedureType)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Procedures, catalogName, schemaName, procedureName, procedureType);
            }

            public static DataTable ExecuteIndexColumnsSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName, string constraintName, string columnName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.IndexColumns, catalogName, schemaName, tableName, constraintName, columnName);
            }

            /// <summary>
            /// Column 1: Catalog = Required
            /// Column 2: Schema = Required
            /// Column 3: Table = Required
            /// Column 4: Index = Optional
            /// </summary>
            public static DataTable ExecuteIndexesSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.Indexes, catalogName, schemaName, tableName);
            }

            /// <summary>
            /// Column 1: AssemblyName = Optional
            /// Column 2: Name = Optional
            /// </summary>
            public static DataTable ExecuteUserDefinedTypesSchemaQuery(string connectionString, string assemblyName, string udtName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.UserDefinedTypes, assemblyName, udtName);
            }

            public static DataTable ExecuteForeignKeysSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName, string constraintName)
            {
                return ExecuteSchemaQuery(connectionString, SqlClientMetaDataCollectionNames.ForeignKeys,
                                          catalogName, schemaName, tableName, constraintName);
            }

            /// <summary>
            /// Column 1: TableCatalog = Required
            /// Column 2: TableSchema = Required
            /// Column 3: TableName = Required
            /// </summary>
            public static DataTable ExecuteColumnSetColumnsSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName)
            {
                return ExecuteSchemaQuery(connectionString, "ColumnSetColumns",
                                          catalogName, schemaName, tableName);
            }

            public static DataTable ExecuteAllColumnsSchemaQuery(string connectionString, string catalogName, string schemaName, string tableName, string columnName)
            {
                return ExecuteSchemaQuery(connectionString, "AllColumns",
                                          catalogName, schemaName, tableName, columnName);
            }

            /// <summary>
            /// args becomes the restriction array, where position, not name, decides which column
            /// each value filters. Supplying more restrictions than a collection defines makes
            /// GetSchema throw, and that exception is wrapped like any other failure.
            /// </summary>
            private static DataTable ExecuteSchemaQuery(string connectionString, string sqlClientMetaDataCollectionName, params string[] args)
            {
                using (var connection = new SqlConnection(connectionString))
                {
                    try
                    {
                        connection.Open();
                        // GetSchema needs an open connection, which is why Open comes first.
                        return connection.GetSchema(sqlClientMetaDataCollectionName, args);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("SQL schema query failed.", ex);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }
    }

    /// <summary>
    /// In the shown code, only MicrosoftAzure changes the output of BuildConnectionString.
    /// </summary>
    public enum DeploymentType
    {
        Local = 0,

        AmazonAws = 1,

        IbmBlueMix = 2,

        Remote = 3,

        MicrosoftAzure = 4,

        Test = 5,

        Production = 6,
    }

    /// <summary>
    /// Of these values, only Binary is checked by PopulateParameters, where it forces an explicit
    /// VarBinary parameter.
    /// </summary>
    public enum DatabaseValueType
    {
        Text = 0,
        Integer = 1,
        Decimal = 2,
        Date = 3,
        Currency = 4,
        Binary = 5,
        Expression = 6,
    }
}
