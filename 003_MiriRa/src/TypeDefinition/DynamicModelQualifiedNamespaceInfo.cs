/*
 * A namespace that names a model by its identifier instead of by a fixed string. Name and
 * LibraryDefinition look the model up by ModelId on every read and cache nothing. They therefore
 * follow a renamed model, and both return null when no model matches the identifier.
 */
using System;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.TypeDefinition
{
  public class DynamicModelQualifiedNamespaceInfo : NamespaceInfo
  {
    public override String Name
    {
      get
      {
        return DetermineName();
      } // get
    } // Name


    public override ILibraryDefinition LibraryDefinition
    {
      get
      {
        IModelDefinition modelDefinition = DetermineModelDefinition();

        return (modelDefinition == null ? null : ((IEditableComponent)modelDefinition).LibraryDefinition);
      } // get
    } // LibraryDefinition


    public Identifier ModelId
    {
      get
      {
        return modelId;
      } // get

      private set
      {
        modelId = value;
      } // set
    } // ModelId

    /// <summary>
    /// Assigned once, in the constructor, through the private setter.
    /// </summary>
    private Identifier modelId;

    public DynamicModelQualifiedNamespaceInfo([NotNull] Identifier modelId)
    {
      Guard.NullArgument(modelId);

      ModelId = modelId;
    } // DynamicModelQualifiedNamespaceInfo

    /// <summary>
    /// The name is the model's namespace name, a dot, and the model's own name: namespace "Sales"
    /// with model "Orders" gives "Sales.Orders". It is null if the lookup finds nothing.
    /// </summary>
    private String DetermineName()
    {
      String name = null; 

      IModelDefinition modelDefinition = DetermineModelDefinition();
      if (modelDefinition != null)
      {
        name = String.Format("{0}.{1}", ((INamespaceProvider)modelDefinition).Namespace.Name, ((INamespaceProvider)modelDefinition).Name);
      }

      return name;
    } // DetermineName

    /// <summary>
    /// The constructor rejects null, so the null check here only matters if ModelId is later
    /// cleared.
    /// </summary>
    private IModelDefinition DetermineModelDefinition()
    {
      return (ModelId == null ? null : ModelDefinitionServicesUtil.FindModelById(ModelId));
    } // DetermineModelDefinition
  } // DynamicModelQualifiedNamespaceInfo
}
