/*
 * Base contract for model items, joining the immutable-object and editable-component contracts. It
 * adds a category, a description, tags, and flags for missing models, missing dependencies and
 * test models.
 */
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.Common
{
  [CannotApplyEqualityOperator]
  public interface IModelDefinition :
    IImmutableObject, IEditableComponent
  {
    #region Properties

    Tag Category { get; }

    string Description { get; set; }

    bool HasMissingDependency { get; }

    bool IsMissingModel { get; }

    bool IsTestModel { get; }

    /// <summary>
    /// Read/write the tags associated with this <see cref="IModelDefinition"/>
    /// </summary>
    TagCollection Tags { get; set; }

    #endregion

    #region Methods

    TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext);

    /// <summary>
    /// The source is typed as any IModelDefinition, so the parameter type alone does not restrict
    /// it to the same kind of model.
    /// </summary>
    void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext);

    #endregion
  }
}
