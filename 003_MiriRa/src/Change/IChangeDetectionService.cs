using MiriRa.Common;
using MiriRa.Entity;

namespace MiriRa.Change
{
  /// <summary>
  /// Compares two versions of a model and describes the difference.
  /// </summary>
  public interface IChangeDetectionService
  {
    #region Methods

    /// <summary>
    /// Both arguments share one model type, so only like versions can be compared.
    /// </summary>
    ChangeContainer DetectChanges<TModelDefinition>(TModelDefinition originalModel, TModelDefinition modifiedModel)
      where TModelDefinition : IModelDefinition;

    /// <summary>
    /// Detects any changes between the two entity versions and records them in the specified EntityChange object.
    /// </summary>
    void DetectEntityChanges(IEntityDefinition originalModel, IEntityDefinition modifiedModel, EntityChange changes);

    /// <summary>
    /// Prunes the recorded entries in place and returns nothing.
    /// </summary>
    void RemoveUnnecessaryEntityChanges(EntityChange workingEntityChange);

    #endregion
  }
}
