using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Project;

namespace MiriRa.Common
{
  /// <summary>
  /// A file-backed resource owned by a model definition.
  /// </summary>
  public interface IModelDefinitionResource :
    IImmutableObject, IEditableComponent
  {
    #region Properties

    string Content { get; }

    /// <summary>
    /// A name change and a plain save are tracked as separate flags, since a rename moves the
    /// stored file.
    /// </summary>
    bool RequiresNameChange { get; }

    bool RequiresSave { get; }

    /// <summary>
    /// Read-only value that indicates the type of model that this implementation is associated with.
    /// </summary>
    ModelResourceType ModelResourceType { get; }

    /// <summary>
    /// Holds the persistence path details that apply when the resource is renamed.
    /// </summary>
    PersistencePathDetailsDco NameChangePersistencePathDetailsDco { get; }

    /// <summary>
    /// The model that "owns" this resource.
    /// Used to determine save location info.
    /// </summary>
    IModelDefinition Owner { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Refreshes the file path the resource uses.
    /// </summary>
    void UpdateFilePath();

    /// <summary>
    /// Copies from the source resource in place, with the context as a parameter.
    /// </summary>
    void UpdateFrom(IModelDefinitionResource sourceModelDefinitionResource, IOperatingContext operatingContext);

    #endregion
  }
}
