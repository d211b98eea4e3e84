/*
 * Defines the ValidationResultEnum enum in the global namespace under a fixed string identifier;
 * it keeps the base classification, adds ExcludedFromIntelliSense, and cannot be declared.
 */
using Renravel.Common.Identifiers;

namespace MiriRa.TypeDefinition
{
  public class ValidationResultEnumTypeDefinition : EnumTypeDefinition
  {
      public ValidationResultEnumTypeDefinition()
          : base("ValidationResultEnum", "ValidationResult", NamespaceInfo.Global, _identifier)
      {
      }

    private static readonly Identifier _identifier = new StringIdentifier("$ValidationResultEnum$");

    public override TypeDefinitionClassification Classification =>
      base.Classification | TypeDefinitionClassification.ExcludedFromIntelliSense;

    public override bool IsDeclarable => false;
  }
}
