namespace VelroLor.DataMaintenance.EntityMetadata
{
  /// <summary>
  /// A variable (column) of an entity as the table builder reads it.
  /// </summary>
  internal abstract class VariableInfo
  {
    public abstract string VariableName { get; }

    public abstract bool IsOptional { get; }

    public abstract string VariableDataType { get; }

    public abstract string VariableDataTypeQualifiedName { get; }

    public abstract bool IsReferenceToParentEntity { get; }

    public abstract bool IsEntityReference { get; }

    public abstract bool IsChildEntityReference { get; }

    public abstract bool IsDerivedChildEntityReference { get; }

    public abstract bool IsChildListReference { get; }
  }
}
