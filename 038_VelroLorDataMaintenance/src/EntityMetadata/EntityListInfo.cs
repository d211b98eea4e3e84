using VelroLor.DataMaintenance.Database;

namespace VelroLor.DataMaintenance.EntityMetadata
{
  /// <summary>
  /// An entity list of an entity and the junction table that holds it.
  /// </summary>
  internal class EntityListInfo
  {
    public string VariableName { get; set; }

    public string VariableDataTypeQualifiedName { get; set; }

    public EntityListJunctionTable JunctionTable { get; set; }
  }
}
