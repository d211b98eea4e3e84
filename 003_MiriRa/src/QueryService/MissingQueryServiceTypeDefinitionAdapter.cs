using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.TypeDefinition;

namespace MiriRa.QueryService
{
  /// <summary>
  /// Represents the type information about a missing query service.
  /// </summary>
  public class MissingQueryServiceTypeDefinitionAdapter : QueryServiceTypeDefinitionAdapter
  {
    /// <summary>
    /// Creates a new <see cref="MissingQueryServiceTypeDefinitionAdapter"/>.
    /// </summary>
    /// <param name="modelId">The ID of the model this type represents.</param>
    /// <param name="operatingContext">The operating context, defining the <see cref="BusinessModuleBoundedContext"/>
    /// in which the type is being resolved.</param>
    public MissingQueryServiceTypeDefinitionAdapter(Identifier modelId, IOperatingContext operatingContext) : base(modelId, operatingContext)
    {
    }

    /// <inheritdoc />
    public override TypeDefinitionClassification Classification =>
      base.Classification | TypeDefinitionClassification.Missing;
  }
}
