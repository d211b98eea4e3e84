// Stand-in for EF Interactive Pre-Generated Views: DatabaseViewCacheContext names the table that holds the view cache.
using System.Data.Common;

namespace InteractivePreGeneratedViews
{
    public class DatabaseViewCacheContext
    {
        public DatabaseViewCacheContext(DbConnection connection, string schemaName, string tableName)
        {
            Connection = connection;
            SchemaName = schemaName ?? "dbo";
            TableName = tableName ?? "__ViewCache";
        }

        public DbConnection Connection { get; }

        public string SchemaName { get; }

        public string TableName { get; }
    }
}
