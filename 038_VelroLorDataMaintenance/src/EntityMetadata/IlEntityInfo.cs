/*
 * Adapts one parsed entity declaration node to the EntityInfo shape the table builder reads,
 * mostly by forwarding its properties. It derives schema names from the entity's namespace and
 * builds the column sets of each table in the inheritance chain. Ancestors and entity-list
 * junction tables are resolved through the owning EntityGraphInfo, so every ancestor must be
 * declared in the same graph.
 */
using System.Collections.Generic;
using System.Linq;
using VelroLor.DataMaintenance.Database;
using VelroLor.DataMaintenance.Interface;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.DataMaintenance.EntityMetadata
{
  /// <summary>
  /// An entity declared in the entity IL.
  /// </summary>
  internal class IlEntityInfo : EntityInfo
  {
    private readonly BaseEntityDeclarationNode _entityDeclarationNode;

    internal IlEntityInfo(EntityGraphInfo entityGraphInfo, BaseEntityDeclarationNode entityDeclarationNode) : base(entityGraphInfo)
    {
      _entityDeclarationNode = entityDeclarationNode;
    }

    internal BaseEntityDeclarationNode EntityDeclarationNode => _entityDeclarationNode;

    public override string SchemaName => TableName.BuildSchemaName(_entityDeclarationNode.EntityQualifiedNameNode.Namespace);

    public override string EntityName => _entityDeclarationNode.EntityQualifiedNameNode.Name;

    public override bool IsChild => _entityDeclarationNode.IsAChildEntity;

    public override bool IsChildList => _entityDeclarationNode.IsAChildEntityList;

    public override bool IsDerived => _entityDeclarationNode.IsADerivedEntity;

    public override bool IsIndirectDerived => _entityDeclarationNode.IsIndirectDerivedChild || _entityDeclarationNode.IsIndirectDerivedChildList;

    /// <summary>
    /// For a derived entity, the first ascendant name is taken as the inheritance root; non-derived
    /// entities, and derived ones with no ascendants, give null.
    /// </summary>
    public override string InheritanceRootQualifiedEntityName => IsDerived ? _entityDeclarationNode.FullyQualifiedAscendantNames.FirstOrDefault()?.FullyQualifiedName : null;

    public override string ParentEntityNamespace => _entityDeclarationNode.ParentEntityQualifiedName?.Namespace;

    public override string ParentEntityName => _entityDeclarationNode.ParentEntityQualifiedName?.Name;

    public override string ParentIdName => _entityDeclarationNode.NameOfParentId;

    /// <summary>
    /// Null when the declaration has no description comment node or its description text was left
    /// out.
    /// </summary>
    public override string Description => _entityDeclarationNode.EntityDescriptionCommentNode?.Description;

    internal bool IsEnumeration => _entityDeclarationNode.EntityDeclarationBodyNode.HasEnumerations;

    /// <summary>
    /// The variables of each table from the inheritance root down to this entity; the root table also holds the system columns.
    /// </summary>
    protected override Dictionary<string, List<VariableInfo>> CreateAncestorVariableInfoCollection()
    {
      var collection = new Dictionary<string, List<VariableInfo>>();
      foreach (var tableVariables in _entityDeclarationNode.AscendantVariableDeclarationNodeListCollection)
      {
        var variableInfos = new List<VariableInfo>();
        // Only the first entry enumerated from the collection receives the system columns.
        if (collection.Count == 0)
        {
          PopulateWithSystemVariableInfos(variableInfos, EntityTable.GetKeyName(this));
        }

        // A variable whose name is already in this table's list, such as a system column, is
        // skipped, so the earlier entry wins.
        variableInfos.AddRange(tableVariables.Value.Where((variable) => variableInfos.All((variableInfo) => variableInfo.VariableName != variable.VariableName)).Select((variable) => new IlVariableInfo(variable)));
        collection.Add(tableVariables.Key, variableInfos);
      }

      return collection;
    }

    public override IEnumerable<EntityInfo> GetAncestorEntityInfos()
    {
      // Each ascendant name is turned into a schema-qualified table name and looked up in the
      // graph. The sequence is lazy, so an ascendant missing from the IL throws only when the
      // sequence is enumerated.
      return _entityDeclarationNode.FullyQualifiedAscendantNames.Select((ancestorName) => EntityGraphInfo.FindEntityInfo(TableName.FromQualifiedEntityName(ancestorName.FullyQualifiedName).ToString()));
    }

    internal IlEntityInfo GetAncestorEntityInfo()
    {
      // Takes the last ascendant; the result is null when there are none or when the match is not
      // an IlEntityInfo.
      return GetAncestorEntityInfos().LastOrDefault() as IlEntityInfo;
    }

    internal IEnumerable<EntityListInfo> GetEntityListEntityInfos()
    {
      return _entityDeclarationNode.EntityDeclarationBodyNode.EntityListDeclarationNodes.Select((entityListDeclarationNode) => new EntityListInfo
      {
        VariableName = entityListDeclarationNode.ListVariableName,
        VariableDataTypeQualifiedName = entityListDeclarationNode.ListItemDataTypeNameNode.FullyQualifiedName,
        JunctionTable = CreateJunctionTable(_entityDeclarationNode.IntersectionTableCollection[entityListDeclarationNode.ListVariableName])
      });
    }

    internal override IEnumerable<EntityListJunctionTable> GetReferencingJunctionTables(string joinTableName)
    {
      // Keeps the referencing intersection tables whose left key is the join table name plus 'Id';
      // e.g. joinTableName 'Order' matches the left key 'OrderId'.
      return _entityDeclarationNode.GetReferencingIntersectionTables().Where((intersectionTable) => intersectionTable.LeftKeyName == joinTableName + "Id").Select(CreateJunctionTable);
    }

    private static EntityListJunctionTable CreateJunctionTable(IntersectionTable intersectionTable)
    {
      // The schema comes from the intersection table's namespace, and the table name is the hashed
      // table name.
      return new EntityListJunctionTable
      {
        TableName = new TableName(TableName.BuildSchemaName(intersectionTable.QualifiedName.Namespace), intersectionTable.HashedTableName),
        PrimaryTableKeyName = intersectionTable.LeftKeyName,
        SecondaryTableKeyName = intersectionTable.RightKeyName
      };
    }
  }
}
