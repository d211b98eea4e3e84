/*
 * Static helpers that build T-SQL text with a CodeWriter: SELECT statements, WHERE clauses,
 * catalog lookups for databases and tables, literal formatting and comments. Each public wrapper
 * creates a writer, calls a protected overload that writes into it and returns the text. Callers
 * can therefore either take a string or append to their own writer. Values become SQL literals
 * through AdornValue and EscapeText, while values beginning with @ pass through as variables.
 * DatabaseValue carries a column name, type and value for criteria, and maps ColumnDataType values
 * to DatabaseValueType.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using VelroLor.DataMaintenance.Interface;
using VelroLor.Framework.CodeWriters;
using VelroLor.Framework.Text;

namespace VelroLor.DataMaintenance.Database
{
    public abstract class SqlServerScriptGenerator
    {
        /// <summary>
        /// @ marks a variable reference in generated SQL; values that start with it are emitted
        /// unquoted.
        /// </summary>
        protected const string DATABASE_VARIABLE_NAME_CHAR = "@";
        protected const string DATABASE_COMMENT = "--";
        protected const string ParameterPrefix = DATABASE_VARIABLE_NAME_CHAR;
      
        #region Public Methods

        public static string GenerateSelectSingleTableSql(string qualifiedTableName, IEnumerable<DatabaseValue> criteria = null)
        {
            using (var writer = new CodeWriter())
            {
                GenerateSelectSingleTableSql(writer, qualifiedTableName, criteria);
                return writer.ToString();
            }
        }

        #endregion

        #region Protected Methods
        
        /// <summary>
        /// Criteria are always inlined as literals here. For example, [dbo].[Order] with a Text
        /// criterion Name = A'b gives SELECT *, FROM [dbo].[Order] and WHERE [Name] = N'A''b' on
        /// successive lines.
        /// </summary>
        protected static void GenerateSelectSingleTableSql(CodeWriter writer, string qualifiedTableName, IEnumerable<DatabaseValue> criteria = null)
        {
            writer.WriteLine("SELECT *");
            writer.BeginIndent(2);
            writer.WriteLine("FROM {0}", qualifiedTableName);
            writer.EndIndent(1);
            if (criteria != null)
            {
                writer.Write(GenerateWhereClause(criteria, false));
            }
        }

        protected static string GenerateWhereClause(IEnumerable<DatabaseValue> criteria, bool isParameterized)
        {
            using (var writer = new CodeWriter())
            {
                string keyword = "WHERE";
                foreach (var criterium in criteria)
                {
                    DatabaseValueType type;
                    object value;
                    if (isParameterized)
                    {
                        type = DatabaseValueType.Expression;
                        value = String.Format("{0}{1}", DATABASE_VARIABLE_NAME_CHAR, criterium.Name.Trim(new Char[] { '[', ']' }));
                    }
                    else
                    {
                        type = criterium.DataType;
                        value = criterium.Value;
                    }
                    GenerateWhereClauseCondition(writer, keyword, criterium.Name, type, value);
                    keyword = "  AND";
                }
                return writer.ToString();
            }
        }
        
        #endregion

        #region Private Methods

        private static void GenerateWhereClauseCondition(CodeWriter writer, string keyword, string columnName, DatabaseValueType columnType, object columnValue)
        {
            string formattedColumnName;
            
            // A name already wrapped in brackets is used as is, so both Id and [Id] become [Id].
            if (columnName.StartsWith("[") && columnName.EndsWith("]"))
            {
                formattedColumnName = columnName;
            }
            else
            {
                formattedColumnName = String.Format("[{0}]", columnName);
            }

            // A null value gives IS NULL, since a comparison with = NULL matches no rows in SQL
            // Server by default.
            if (columnValue == null)
            {
                writer.WriteLine("{0} {1} IS NULL", keyword, formattedColumnName);
                return;
            }

            var stringValue = columnValue as string;
            // Strings starting with @ outside text columns are treated as variables and left unquoted.
            // All other values are quoted or formatted by their type.
            if (columnType == DatabaseValueType.Text || stringValue == null || !stringValue.StartsWith(DATABASE_VARIABLE_NAME_CHAR))
            {
                stringValue = AdornValue(columnType, columnValue);
            }
            
            writer.WriteLine("{0} {1} = {2}", keyword, formattedColumnName, stringValue);
        }

        #endregion

        #region Static Protected Methods

        public static string GenerateSelectDatabaseTableSql()
        {
            using (var writer = new CodeWriter())
            {
                GenerateSelectDatabaseTableSql(writer, String.Format("{0}DatabaseName", DATABASE_VARIABLE_NAME_CHAR));
                return writer.ToString();
            }
        }

        protected static void GenerateSelectDatabaseTableSql(CodeWriter writer, string databaseName)
        {
            // A name starting with @ is written as a variable, and any other name becomes an N''
            // literal; for example, Sales gives name = N'Sales'.
            var adornedDatabaseName = databaseName.StartsWith(DATABASE_VARIABLE_NAME_CHAR)
                ? databaseName
                : String.Format("N'{0}'", databaseName);
            writer.Write("SELECT * FROM sys.databases WHERE name = {0}", adornedDatabaseName);
        }

        public static string GenerateSelectTableTableSql()
        {
            using (var writer = new CodeWriter())
            {
                GenerateSelectTableTableSql(writer, String.Format("{0}TableName", DATABASE_VARIABLE_NAME_CHAR));
                return writer.ToString();
            }
        }

        protected static void GenerateSelectTableTableSql(CodeWriter writer, string tableName)
        {
            var adornedTableName = tableName.StartsWith(DATABASE_VARIABLE_NAME_CHAR)
                ? tableName
                : String.Format("N'{0}'", tableName);
            writer.Write("SELECT * FROM sys.tables WHERE name = {0}", adornedTableName);
        }

        /// <summary>
        /// Returns one schema-name and table-name pair for each user table.
        /// </summary>
        protected static string GenerateSelectTableNamesSql()
        {
            using (var writer = new CodeWriter())
            {
                writer.WriteLine("SELECT [schema].name, [table].name ");
                writer.WriteLine("  FROM sys.tables [table] ");
                writer.WriteLine("  JOIN sys.schemas [schema] ON [schema].schema_id = [table].schema_id ");
                return writer.ToString();
            }
        }

        /// <summary>
        /// Only text is escaped. Date is quoted, in ISO 8601 form when it is a DateTime. Numeric values
        /// are formatted with the invariant culture.
        /// </summary>
        protected static string AdornValue(DatabaseValueType dataType, object dataValue)
        {
            // For example, Text O'Neil gives N'O''Neil', Decimal 1.5 gives 1.5 whatever the
            // current culture, and a Date given as a string is quoted unchanged. Text values are
            // cast to string, so a non-string value under Text throws InvalidCastException.
            switch (dataType)
            {
                case DatabaseValueType.Text:
                    return String.Format("N'{0}'", EscapeText((string)dataValue));
                case DatabaseValueType.Date:
                    return String.Format("'{0}'", dataValue is DateTime ? ((DateTime)dataValue).ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) : Convert.ToString(dataValue, CultureInfo.InvariantCulture));
                default:
                    return Convert.ToString(dataValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Prefixes the text with the -- line comment marker and a space. The text must stay on one
        /// line, since anything after a newline would be read as SQL.
        /// </summary>
        public static string BuildComment(string comment)
        {
            return String.Format("{0} {1}", DATABASE_COMMENT, comment);
        }

        /// <summary>
        /// Only single quotes are doubled, and a null text throws NullReferenceException.
        /// </summary>
        protected static string EscapeText(string text)
        {
            return text.Replace("'", "''");
        }

        #endregion
    }

    /// <summary>
    /// One column criterion or value: a column name, the type that decides how the value is
    /// formatted, and the value itself.
    /// </summary>
    public class DatabaseValue
    {
        public const string NullExpression = "NULL";

        public string Name { get; set; }
        public DatabaseValueType DataType { get; set; }
        public object Value { get; set; }

        public DatabaseValue(string name, DatabaseValueType dataType, object value)
        {
            Name = name;
            DataType = dataType;
            Value = value;
        }

        /// <summary>
        /// Booleans, relations and event registrations all map to integers, and time spans map to
        /// binary. Any column type not listed throws ApplicationException.
        /// </summary>
        public static DatabaseValueType ConvertColumnDataType(ColumnDataType columnDataType)
        {
            switch (columnDataType)
            {
                case ColumnDataType.Boolean:
                case ColumnDataType.Integer:
                case ColumnDataType.Relation:
                case ColumnDataType.EventRegistration:
                    return DatabaseValueType.Integer;
                case ColumnDataType.Date:
                    return DatabaseValueType.Date;
                case ColumnDataType.Currency:
                case ColumnDataType.Decimal:
                    return DatabaseValueType.Decimal;
                case ColumnDataType.Text:
                    return DatabaseValueType.Text;
                case ColumnDataType.Timespan:
                    return DatabaseValueType.Binary;
                default:
                    throw new ApplicationException(String.Format("Unknown column data type {0}.", columnDataType));
            }
        }
    }
}
