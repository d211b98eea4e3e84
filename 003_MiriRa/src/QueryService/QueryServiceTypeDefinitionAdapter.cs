using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.QueryService
{
  /// <summary>
  /// Represents the specialised type information about a query.
  /// </summary>
  public class QueryServiceTypeDefinitionAdapter : TypeDefinitionAdapter
  {
    /// <inheritdoc />
    public override bool HasMembers => QueryServiceDefinition.Properties.ManagedProperties.Any();

    /// <inheritdoc />
    public override IModelDefinition ModelDefinition => QueryServiceDefinition;

    /// <inheritdoc />
    public override TypeDefinitionClassification Classification =>
      TypeDefinitionClassification.SupportsUiListConversion | TypeDefinitionClassification.QueryService;

    /// <summary>
    /// Gets the <see cref="IQueryServiceDefinition"/> which defines the <see cref="Identifier"/> this
    /// <see cref="QueryServiceTypeDefinitionAdapter"/> represents.
    /// </summary>
    protected IQueryServiceDefinition QueryServiceDefinition => QueryServiceDefinitionService.Current.FindById(Id);

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryServiceTypeDefinitionAdapter"/> class.
    /// </summary>
    /// <param name="modelId">The unique identifier of the query service.</param>
    /// <param name="operatingContext">The context in which this type definition will live.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public QueryServiceTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext)
      : base(modelId, operatingContext)
    {}

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override object Clone()
    {
      try
      {
        // The clone keeps only the Id and context. The definition is looked up again by Id on each
        // access, so no definition state is copied.
        return new QueryServiceTypeDefinitionAdapter(Id, OperatingContext) { IsClone = true };
      }
      catch (Exception e)
      {
        ExceptionLogger.LogException(e, "cloning type [{0}]", this);
        throw;
      }
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
    {
      // This cast assumes the model behind a query service type is always an
      // IQueryServiceDefinition, and it throws otherwise.
      var qs=(IQueryServiceDefinition)modelDefinition;
      var complexType=new ComplexTypeDefinition(qs);

      var visitor=new QueryServicePropertyVisitor(complexType, operatingContext);

      foreach (var property in qs.Properties.ManagedProperties)
      {
        property.Accept(visitor);
      }

      return complexType;
    }

    /// <summary>
    /// Property visitor for query services, which do not support child entity properties.
    /// </summary>
    private class QueryServicePropertyVisitor : TypeTranslatorEntityPropertyVisitor
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public QueryServicePropertyVisitor(ComplexTypeDefinition complexType, IOperatingContext operatingContext)
        : base(complexType, operatingContext)
      {}

      /// <inheritdoc />
      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void Visit(ChildEntityDefinitionProperty property)
      {
        try
        {
          // The exception is thrown and logged here so that the failing property is recorded
          // before it propagates, in line with the serializer's rejection of child entity
          // properties.
          throw new NotSupportedException();
        }
        catch (Exception e)
        {
          ExceptionLogger.LogException(e, "visiting child entity property [{0}]", property);
          throw;
        }
      }
    }
  }
}
