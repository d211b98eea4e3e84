/*
 * Abstract metadata for one entity: subclasses supply its names, parent and inheritance flags and
 * build its map of ancestor variables, while the base class holds the shared EntityGraphInfo and
 * caches that map. EntityTable reads these members to build its columns and key name.
 * PopulateWithSystemVariableInfos is a static helper that appends the four system variables to a
 * list it is given.
 */
using System.Collections.Generic;

using VelroLor.DataMaintenance.Database;

namespace VelroLor.DataMaintenance.EntityMetadata
{
  internal abstract class EntityInfo
  {
    internal EntityGraphInfo EntityGraphInfo { get; private set; }

    public abstract string SchemaName { get; }

    public abstract string EntityName { get; }

    public abstract bool IsChild { get; }

    public abstract bool IsChildList { get; }

    public abstract bool IsDerived { get; }

    public abstract bool IsIndirectDerived { get; }

    public abstract string InheritanceRootQualifiedEntityName { get; }

    public abstract string ParentEntityNamespace { get; }

    public abstract string ParentEntityName { get; }

    /// <summary>
    /// Null unless both namespace and name are non-empty; for example namespace Acme.Sales and name
    /// Order give Acme.Sales.Order.
    /// </summary>
    public string ParentEntityQualifiedName => !string.IsNullOrEmpty(ParentEntityNamespace) && !string.IsNullOrEmpty(ParentEntityName) ? $"{ParentEntityNamespace}.{ParentEntityName}" : null;

    public abstract string ParentIdName { get; }

    protected Dictionary<string, List<VariableInfo>> AncestorVariableInfoCollection { get; private set; }

    public abstract string Description { get; }

    internal EntityInfo(EntityGraphInfo entityGraphInfo)
    {
      EntityGraphInfo = entityGraphInfo;
    }

    internal Dictionary<string, List<VariableInfo>> GetAncestorVariableInfoCollection()
    {
      // The subclass builds the map on the first call and later calls reuse it; a null result is
      // not cached, so the next call builds again.
      return AncestorVariableInfoCollection ?? (AncestorVariableInfoCollection = CreateAncestorVariableInfoCollection());
    }

    protected abstract Dictionary<string, List<VariableInfo>> CreateAncestorVariableInfoCollection();

    /// <summary>
    /// Appends, in order, the id variable under the given idName as Integer, then ObjectId as Text,
    /// EventRegistration and TimeStamp; existing entries are not checked, so calling it twice adds
    /// them twice.
    /// </summary>
    internal static void PopulateWithSystemVariableInfos(List<VariableInfo> variableInfoList, string idName)
    {
      variableInfoList.Add(new IlVariableInfo(new Grammar.Entity.CSharp.Node.VariableDeclarationNode() { VariableName = idName, VariableDataTypeQualifiedNameNode = new Grammar.Entity.CSharp.Node.QualifiedNameNode() { QualifiedName = new Grammar.Common.QualifiedName("Integer") } }));
      variableInfoList.Add(new IlVariableInfo(new Grammar.Entity.CSharp.Node.VariableDeclarationNode() { VariableName = "ObjectId", VariableDataTypeQualifiedNameNode = new Grammar.Entity.CSharp.Node.QualifiedNameNode() { QualifiedName = new Grammar.Common.QualifiedName("Text") } }));
      variableInfoList.Add(new IlVariableInfo(new Grammar.Entity.CSharp.Node.VariableDeclarationNode() { VariableName = "EventRegistration", VariableDataTypeQualifiedNameNode = new Grammar.Entity.CSharp.Node.QualifiedNameNode() { QualifiedName = new Grammar.Common.QualifiedName("EventRegistration") } }));
      variableInfoList.Add(new IlVariableInfo(new Grammar.Entity.CSharp.Node.VariableDeclarationNode() { VariableName = "TimeStamp", VariableDataTypeQualifiedNameNode = new Grammar.Entity.CSharp.Node.QualifiedNameNode() { QualifiedName = new Grammar.Common.QualifiedName("Timestamp") } }));
    }

    public abstract IEnumerable<EntityInfo> GetAncestorEntityInfos();

    /// <summary>
    /// Default for entities with no junction tables: an empty list, whatever name is passed.
    /// </summary>
    internal virtual IEnumerable<EntityListJunctionTable> GetReferencingJunctionTables(string joinTableName)
    {
      return new List<EntityListJunctionTable>();
    }
  }
}
