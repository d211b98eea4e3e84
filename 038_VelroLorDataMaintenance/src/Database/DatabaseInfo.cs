/*
 * Holds the server, credentials, deployment type and timeout of a target SQL Server database, and
 * derives two connection strings from them.
 */
using System;

namespace VelroLor.DataMaintenance.Database
{
    /// <summary>
    /// The target SQL Server database of a migration and the connection strings built from it.
    /// </summary>
    [Serializable]
    public class DatabaseInfo
    {
        public static string DefaultSchemaName => "dbo";

        public static string MasterDatabaseName => "master";

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public bool WindowsAuthentication { get; set; }

        public DeploymentType DeploymentType { get; set; }

        public int? CommandTimeout { get; set; }

        /// <summary>
        /// Both connection strings are rebuilt on each read, so they reflect the current property
        /// values; the master string differs only in targeting the master database.
        /// </summary>
        public string ConnectionString => SqlUtility.BuildConnectionString(ServerName, DatabaseName, UserId, Password, WindowsAuthentication, DeploymentType);

        public string MasterConnectionString => SqlUtility.BuildConnectionString(ServerName, MasterDatabaseName, UserId, Password, WindowsAuthentication, DeploymentType);
    }
}
