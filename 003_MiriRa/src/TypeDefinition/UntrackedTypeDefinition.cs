/*
 * A complex type with caller-supplied name, namespace and identifier whose classification is
 * NotTracked alone.
 */
using Renravel.Common.Identifiers;

namespace MiriRa.TypeDefinition
{
  public class UntrackedTypeDefinition : ComplexTypeDefinition
  {
    public UntrackedTypeDefinition(string name, NamespaceInfo namespaceInfo, Identifier identifier)
      : base(name, namespaceInfo, identifier)
    {
    }

    public override TypeDefinitionClassification Classification => TypeDefinitionClassification.NotTracked;
  }
}
