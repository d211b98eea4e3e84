/*
 * Parses a project's entity IL with the entity grammar and flattens the declared entities,
 * including child, child-list and derived entities nested at any depth, into one list. Lookups
 * match entities by schema-qualified table name, or by bare entity name for schema resolution.
 * Each entity info keeps a reference back to this graph so it can resolve its ancestors through
 * FindEntityInfo, and tables the IL does not declare get a SpecialEntityInfo built from their
 * column list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelroLor.DataMaintenance.Database;
using VelroLor.DataMaintenance.Interface;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Configuration;
using VelroLor.Grammar.Entity.Gateway;
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.DataMaintenance.EntityMetadata
{
  /// <summary>
  /// The entities of a project, read from its entity IL with the entity grammar.
  /// </summary>
  internal class EntityGraphInfo
  {
    private readonly List<IlEntityInfo> _entityInfos = new List<IlEntityInfo>();

    internal static EntityGraphInfo Create(string entityIl, string projectName, IEnumerable<string> providedQualifiedNames)
    {
      var entityGraphInfo = new EntityGraphInfo();
      // An empty or null IL yields an empty graph: GetSchemaName then returns dbo, IsEnumeration
      // returns false and FindEntityInfo throws.
      if (string.IsNullOrEmpty(entityIl))
      {
        return entityGraphInfo;
      }

      // A null list of provided names becomes an empty list, so the parser settings never carry
      // null there.
      var parserSettings = new ParserSettings
      {
        Project = new ProjectSettings { ProjectName = projectName, RenravelProvidedFullyQualifiedNames = providedQualifiedNames?.ToList() ?? new List<string>() },
        EntityClassification = new EntityClassificationSettings()
      };
      var entityDefinitionNode = new EntityParserGateway().Parse(entityIl, parserSettings);
      // Only the top-level entity declarations are walked here; read-only entity declarations from
      // the parse are not added to the graph.
      entityGraphInfo.AddEntityInfos(entityDefinitionNode.EntityDeclarationNodes);
      return entityGraphInfo;
    }

    private void AddEntityInfos(IEnumerable<BaseEntityDeclarationNode> entityDeclarationNodes)
    {
      foreach (var entityDeclarationNode in entityDeclarationNodes)
      {
        // Each node is added before its body is recursed into, so a parent precedes its children,
        // child lists and derived entities, and this order decides which entity FirstOrDefault
        // matches.
        _entityInfos.Add(new IlEntityInfo(this, entityDeclarationNode));
        var body = entityDeclarationNode.EntityDeclarationBodyNode;
        AddEntityInfos(body.ChildEntityDeclarationNodes.Cast<BaseEntityDeclarationNode>().Concat(body.ChildEntityListDeclarationNodes).Concat(body.DerivedEntityDeclarationNodes));
      }
    }

    internal IEnumerable<EntityInfo> EnumerateEntityInfos() => _entityInfos;

    internal string GetSchemaName(string simpleTableName)
    {
      // Matches on the unqualified entity name only; if two namespaces declare the same name, the
      // first in list order wins, and an unknown name yields dbo.
      return _entityInfos.FirstOrDefault((entityInfo) => entityInfo.EntityName == simpleTableName)?.SchemaName ?? DatabaseInfo.DefaultSchemaName;
    }

    internal bool IsEnumeration(string qualifiedTableName)
    {
      return _entityInfos.Any((entityInfo) => GetQualifiedTableName(entityInfo) == qualifiedTableName && entityInfo.IsEnumeration);
    }

    internal EntityInfo FindEntityInfo(string qualifiedTableName)
    {
      var entityInfo = _entityInfos.FirstOrDefault((ilEntityInfo) => GetQualifiedTableName(ilEntityInfo) == qualifiedTableName);
      if (entityInfo == null)
      {
        throw new ApplicationException($"Entity table '{qualifiedTableName}' is not declared in the entity IL.");
      }

      return entityInfo;
    }

    /// <summary>
    /// Creates a new wrapper on each call instead of looking one up, so the special table need not
    /// appear in the IL.
    /// </summary>
    internal EntityInfo FindEntityInfo(SpecialEntityTableInfo specialEntityTableInfo)
    {
      return new SpecialEntityInfo(this, specialEntityTableInfo);
    }

    private static string GetQualifiedTableName(EntityInfo entityInfo) => new TableName(entityInfo.SchemaName, entityInfo.EntityName).ToString();

    /// <summary>
    /// A system table the IL does not declare, described by its columns.
    /// </summary>
    private class SpecialEntityInfo : EntityInfo
    {
      private readonly SpecialEntityTableInfo _specialEntityTableInfo;

      internal SpecialEntityInfo(EntityGraphInfo entityGraphInfo, SpecialEntityTableInfo specialEntityTableInfo) : base(entityGraphInfo)
      {
        _specialEntityTableInfo = specialEntityTableInfo;
      }

      public override string SchemaName => _specialEntityTableInfo.TableName.Schema;

      public override string EntityName => _specialEntityTableInfo.TableName.Name;

      public override bool IsChild => false;

      public override bool IsChildList => false;

      public override bool IsDerived => false;

      public override bool IsIndirectDerived => false;

      public override string InheritanceRootQualifiedEntityName => null;

      public override string ParentEntityNamespace => null;

      public override string ParentEntityName => null;

      public override string ParentIdName => null;

      public override string Description => null;

      protected override Dictionary<string, List<VariableInfo>> CreateAncestorVariableInfoCollection()
      {
        var variableInfos = new List<VariableInfo>();
        // The system columns for the table's key name come first, then one variable per listed
        // property; a trailing '?' on the data type marks optional ones, e.g. an optional int
        // becomes 'int?'. All go into one entry keyed by the bracketed table name.
        PopulateWithSystemVariableInfos(variableInfos, EntityTable.GetKeyName(this));
        variableInfos.AddRange(_specialEntityTableInfo.Properties.Select((property) => new IlVariableInfo(new Grammar.Entity.CSharp.Node.VariableDeclarationNode() { VariableName = property.Name, VariableDataTypeQualifiedNameNode = new Grammar.Entity.CSharp.Node.QualifiedNameNode() { QualifiedName = new QualifiedName(property.DataType + (property.IsOptional ? "?" : string.Empty)) } })));
        return new Dictionary<string, List<VariableInfo>> { { _specialEntityTableInfo.TableName.ToBracketedString(), variableInfos } };
      }

      public override IEnumerable<EntityInfo> GetAncestorEntityInfos() => Enumerable.Empty<EntityInfo>();
    }
  }
}
