/*
 * Plain data holder pairing a table name with the names of a primary and a secondary table key.
 */
using VelroLor.DataMaintenance.Interface;

namespace VelroLor.DataMaintenance.Database
{
    internal class EntityListJunctionTable
    {
        public TableName TableName { get; set; }
        public string PrimaryTableKeyName { get; set; }
        public string SecondaryTableKeyName { get; set; }
    }
}
