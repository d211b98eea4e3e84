/*
 * Filters type definitions for display-field behavior parameters. A type passes unless it carries
 * a view-related classification flag, and even then it passes if it is a UiParameterTypeDefinition
 * or an EventDetailTypeDefinition.
 */
using System;
using Renravel.Common;
using Renravel.Common.Collection;

namespace MiriRa.TypeDefinition
{
  public class DisplayFieldBehaviorParameterTypeFilter : ICollectionFilter<ITypeDefinition>
  {
    public Boolean CanInclude(ITypeDefinition typeDefinition)
    {
      try
      {
        // Any of the four view flags excludes the type unless one of the two instance checks
        // passes; a type with none of them is always included.
        return (!typeDefinition.Classification.HasAnyFlag(TypeDefinitionClassification.View, TypeDefinitionClassification.ViewElement, TypeDefinitionClassification.ViewElementList, TypeDefinitionClassification.ViewElementPack)) || typeDefinition.IsInstanceOf<UiParameterTypeDefinition>() || typeDefinition.IsInstanceOf<EventDetailTypeDefinition>();
      }
      catch (Exception e)
      {
        // The failure is logged together with the offending definition and then rethrown
        // unchanged.
        ExceptionLogger.LogException(e, "determining whether we can include the type definition [{0}]", typeDefinition);
        throw;
      }
    } // CanInclude
  } // DisplayFieldBehaviorParameterTypeFilter
}
