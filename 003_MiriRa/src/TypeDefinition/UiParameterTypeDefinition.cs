/*
 * Declares the built-in UiParameter view-element type in the global namespace, identified by a
 * fixed GUID that Id also returns.
 */
using System;
using Renravel.Common.Identifiers;
using MiriRa.Configuration;

namespace MiriRa.TypeDefinition
{
  public class UiParameterTypeDefinition : ComplexTypeDefinition, INullableTypeWrappable
  {
      public UiParameterTypeDefinition()
          : base("UiParameter", NamespaceInfo.Global, _identifier)
      {
      }

    private static readonly Identifier _identifier =
      new GuidIdentifier(Guid.Parse("91713f8e-9fea-4cd7-8973-d5ba81e4742a"));

    public override Identifier Id => _identifier;

    public override TypeDefinitionClassification Classification =>
      TypeDefinitionClassification.BuiltIn | TypeDefinitionClassification.ViewElement;

    /// <summary>
    /// Lets optional properties of this type be wrapped in a NullableTypeDefinition.
    /// </summary>
    public override bool SupportsNullableWrapper => true;
  }
}
