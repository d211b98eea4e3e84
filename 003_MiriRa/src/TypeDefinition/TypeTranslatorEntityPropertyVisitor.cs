/*
 * Translates entity definition properties into members of a ComplexTypeDefinition by visiting each
 * property kind. Simple and data transfer properties go through the same steps: choose the member
 * type, add a member unless one with that name already exists, then copy the property's
 * optionality onto the member. Process properties add nothing, and child properties are left to
 * subclasses. The target type and operating context are fixed at construction and shared by every
 * visit, so one visitor instance keeps filling the same type.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.VariableDefinition;

namespace MiriRa.TypeDefinition
{
  public abstract class TypeTranslatorEntityPropertyVisitor : IEntityDefinitionPropertyVisitor
  {
    private readonly IOperatingContext _operatingContext;
    private readonly ComplexTypeDefinition _typeDefinition;

    protected TypeTranslatorEntityPropertyVisitor(
      ComplexTypeDefinition typeDefinition, IOperatingContext operatingContext)
    {
      _typeDefinition = typeDefinition;
      _operatingContext = operatingContext;
    }

    protected IOperatingContext OperatingContext => _operatingContext;

    protected ComplexTypeDefinition TypeDefinition => _typeDefinition;

    /// <summary>
    /// Subclasses decide how a child entity property becomes a member; the base class adds nothing
    /// for it.
    /// </summary>
    public abstract void Visit(ChildEntityDefinitionProperty childEntityDefinitionProperty);

    public virtual void Visit(SimpleEntityDefinitionProperty simpleEntityDefinitionProperty)
    {
      try
      {
        ITypeDefinition dataType = simpleEntityDefinitionProperty.DataType;
        // An optional property becomes a nullable wrapper only when its type supports one;
        // otherwise the plain type is kept.
        if (simpleEntityDefinitionProperty.IsOptional && dataType.SupportsNullableWrapper)
          dataType = new NullableTypeDefinition((INullableTypeWrappable) dataType);

        // The test uses the original DataType, so for a complex type the lazy reference by Id
        // replaces any nullable wrapper made just above.
        if (simpleEntityDefinitionProperty.DataType is IComplexTypeDefinition)
          dataType = new LazyComplexTypeDefinition(dataType.Id);

        // A name already present is skipped, so the first visit decides the member's type; an
        // inherited, overridden property also records its override owner as OriginatorEntity,
        // which is null when that owner is not an IEntityDefinition.
        if (TypeDefinition.Variables.All(variable => variable.MemberName != simpleEntityDefinitionProperty.Name))
          if (simpleEntityDefinitionProperty.IsInherited && simpleEntityDefinitionProperty.IsAnyOverridden)
            TypeDefinition.AddMember(
              new TypeMemberDefinition(simpleEntityDefinitionProperty.Name, TypeDefinition, dataType)
              {
                OriginatorEntity = simpleEntityDefinitionProperty.OverrideOwnerModel as IEntityDefinition
              });
          else
            TypeDefinition.AddMember(simpleEntityDefinitionProperty.Name, dataType);

        // Runs for existing members too, so a repeated visit still updates IsOptional; members
        // that are not VariableDefinition instances are left unchanged.
        VariableDefinition.VariableDefinition memberDefinition =
          TypeDefinition.Variables.FirstOrDefault(member => member.MemberName == simpleEntityDefinitionProperty.Name)
            as VariableDefinition.VariableDefinition;

        if (memberDefinition != null)
          memberDefinition.IsOptional = simpleEntityDefinitionProperty.IsOptional;
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "visiting simple entity property [{0}]", simpleEntityDefinitionProperty);
        throw;
      }
    }

    public void Visit(ProcessEntityDefinitionProperty processEntityDefinitionProperty)
    {
    }

    /// <summary>
    /// Follows the same steps as the simple-property visit, applied to data transfer properties.
    /// </summary>
    public virtual void Visit(DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty)
    {
      try
      {
        try
        {
          ITypeDefinition dataType = dataTransferEntityDefinitionProperty.DataType;
          if (dataTransferEntityDefinitionProperty.IsOptional && dataType.SupportsNullableWrapper)
            dataType = new NullableTypeDefinition((INullableTypeWrappable) dataType);

          if (dataTransferEntityDefinitionProperty.DataType is IComplexTypeDefinition)
            dataType = new LazyComplexTypeDefinition(dataType.Id);

          if (TypeDefinition.Variables.All(
            variable => variable.MemberName != dataTransferEntityDefinitionProperty.Name))
            if (dataTransferEntityDefinitionProperty.IsInherited && dataTransferEntityDefinitionProperty.IsAnyOverridden)
              TypeDefinition.AddMember(
                new TypeMemberDefinition(dataTransferEntityDefinitionProperty.Name, TypeDefinition, dataType)
                {
                  OriginatorEntity = dataTransferEntityDefinitionProperty.OverrideOwnerModel as IEntityDefinition
                });
            else
              TypeDefinition.AddMember(dataTransferEntityDefinitionProperty.Name, dataType);

          VariableDefinition.VariableDefinition member =
            TypeDefinition.Variables.FirstOrDefault(
              entry => entry.MemberName == dataTransferEntityDefinitionProperty.Name)
              as VariableDefinition.VariableDefinition;

          if (member != null)
            member.IsOptional = dataTransferEntityDefinitionProperty.IsOptional;
        }
        catch (Exception ex)
        {
          ExceptionLogger.LogException(ex, "visiting simple entity property [{0}]", dataTransferEntityDefinitionProperty);
          throw;
        }
      }
      catch (Exception ex)
      {
        ExceptionLogger.LogException(ex, "visiting process data transfer property [{0}]",
          dataTransferEntityDefinitionProperty);
        throw;
      }
    }
  }
}
