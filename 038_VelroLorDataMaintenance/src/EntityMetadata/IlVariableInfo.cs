/*
 * Exposes one parsed variable declaration node as a VariableInfo, reading each property from the
 * node on every access.
 */
using VelroLor.Grammar.Entity.Node;

namespace VelroLor.DataMaintenance.EntityMetadata
{
  /// <summary>
  /// A variable declared in the entity IL.
  /// </summary>
  internal class IlVariableInfo : VariableInfo
  {
    private readonly VariableDeclarationNode _variableDeclarationNode;

    internal IlVariableInfo(VariableDeclarationNode variableDeclarationNode)
    {
      _variableDeclarationNode = variableDeclarationNode;
    }

    public override string VariableName => _variableDeclarationNode.VariableName;

    /// <summary>
    /// Optionality comes from the optional marker on the data type's name node, not from the
    /// variable itself.
    /// </summary>
    public override bool IsOptional => _variableDeclarationNode.VariableDataTypeQualifiedNameNode.MarkedAsOptional;

    public override string VariableDataType => _variableDeclarationNode.VariableDataTypeQualifiedNameNode.Name;

    /// <summary>
    /// An empty or null namespace gives null here, while VariableDataType still carries the simple
    /// name, so callers can tell namespaced types from plain ones by this value.
    /// </summary>
    public override string VariableDataTypeQualifiedName => string.IsNullOrEmpty(_variableDeclarationNode.VariableDataTypeQualifiedNameNode.Namespace) ? null : _variableDeclarationNode.VariableDataTypeQualifiedNameNode.FullyQualifiedName;

    public override bool IsReferenceToParentEntity => _variableDeclarationNode.IsReferenceToTheParentEntity;

    public override bool IsEntityReference => _variableDeclarationNode.IsAnEntityReference;

    public override bool IsChildEntityReference => _variableDeclarationNode.IsAChildEntityReference;

    public override bool IsDerivedChildEntityReference => _variableDeclarationNode.IsADerivedChildEntityReference;

    public override bool IsChildListReference => _variableDeclarationNode.IsAChildListReference;
  }
}
