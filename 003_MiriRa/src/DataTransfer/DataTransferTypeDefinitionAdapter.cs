/*
 * Exposes a data transfer definition as a type definition classified as DataTransfer. The adapter
 * keeps only the model Id and the operating context, and looks up the definition through
 * DataTransferDefinitionService.Current on each access. CreateComplexType builds the complex type
 * from that definition: it links the base type through the BasedOn Id and lets a nested visitor
 * translate each managed property. Child entity properties are rejected during that translation.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.DataTransfer
{
  public class DataTransferTypeDefinitionAdapter : TypeDefinitionAdapter
  {
    #region Constructors

    public DataTransferTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext) : base(modelId, operatingContext)
    {
    }

    #endregion

    #region Properties

    public override bool HasMembers
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return DataTransferDefinition.Properties.ManagedProperties.Any(); }
    }

    public override IModelDefinition ModelDefinition
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return DataTransferDefinition; }
    }

    public override TypeDefinitionClassification Classification
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return TypeDefinitionClassification.DataTransfer; }
    }

    protected IDataTransferDefinition DataTransferDefinition
    {
      // A fresh lookup on each get, so the result is whatever FindById returns for this Id at that
      // moment.
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return DataTransferDefinitionService.Current.FindById(Id); }
    }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override object Clone()
    {
      try
      {
        // A clone shares the Id and the operating context and is marked IsClone. No definition
        // state needs copying, since every read goes through the lookup.
        return new DataTransferTypeDefinitionAdapter(Id, OperatingContext) { IsClone = true };
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "cloning type [{0}]", this);
        throw;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IComplexTypeDefinition CreateComplexType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
    {
      // A direct cast: a model definition that is not an IDataTransferDefinition throws
      // InvalidCastException.
      IDataTransferDefinition dataTransferDefinition = (IDataTransferDefinition) modelDefinition;

      ComplexTypeDefinition complexTypeDefinition = new ComplexTypeDefinition(dataTransferDefinition);

      // Without BasedOn, the base type stays unset.
      if (dataTransferDefinition.BasedOn != null)
      {
        complexTypeDefinition.BaseTypeDefinition = TypeDefinitionService.Current.FindById(dataTransferDefinition.BasedOn.Id);
      }

      var visitor = new TypeTranslatorDataTransferEntityPropertyVisitor(complexTypeDefinition, operatingContext);

      foreach (var property in dataTransferDefinition.Properties.ManagedProperties)
      {
        property.Accept(visitor);
      }

      return complexTypeDefinition;
    }

    private class TypeTranslatorDataTransferEntityPropertyVisitor : TypeTranslatorEntityPropertyVisitor
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      public TypeTranslatorDataTransferEntityPropertyVisitor(ComplexTypeDefinition complexTypeDefinition, IOperatingContext operatingContext) : base(complexTypeDefinition, operatingContext)
      {
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void Visit(ChildEntityDefinitionProperty property)
      {
        try
        {
          // Visiting a child entity property always throws NotSupportedException. It is logged and
          // rethrown, which aborts CreateComplexType.
          throw new NotSupportedException();
        }
        catch (Exception exception)
        {
          ExceptionLogger.LogException(exception, "visiting child entity property [{0}]", property);
          throw;
        }
      }
    }

    #endregion
  }
}
