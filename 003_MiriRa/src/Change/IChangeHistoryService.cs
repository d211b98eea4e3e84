using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.View;

namespace MiriRa.Change
{
  /// <summary>
  /// The IChangeHistoryService is intended as an abstration of the manner for which ChangeHistories are retrieved. This allows for centralized management of this
  /// process. There should never be a case in which an application component interacts with a change history other than through this interface.
  /// 
  /// Note: Specific instances of the the service are on a per type basis. Therefore there is only ever one instance of the ProjectChangeHistory changeable in the
  /// IChangeHistoryService implementation used at runtime.  
  /// </summary>
  public interface IChangeHistoryService :
    IModelDefinitionServiceBase<IChangeLog>
  {
    #region Methods

    /// <summary>
    /// Needs a LibraryDco to find the library whose project history is checked or loaded.
    /// </summary>
    void EnsureHasLatestProjectChangeHistory(IOperatingContext operatingContext, LibraryDco libraryDco);

    /// <summary>
    /// Looks up a log by type. The type is Local or Project.
    /// </summary>
    IChangeLog FindByChangeHistoryType(ChangeLogType changeLogType, IOperatingContext operatingContext, LibraryDco libraryDco);


    /// <summary>
    /// The three LogChange overloads record the difference between a pair of versions of an entity,
    /// an element pack or a view.
    /// </summary>
    void LogChange(IEntityDefinition originalDefinition, IEntityDefinition changedDefinition, IOperatingContext operatingContext);

    void LogChange(IViewElementPackDefinition originalDefinition, IViewElementPackDefinition changedDefinition, IOperatingContext operatingContext);

    void LogChange(IViewDefinition originalDefinition, IViewDefinition changedDefinition, IOperatingContext operatingContext);

    /// <summary>
    /// Publish change logs have their own Persist overload and are retrieved separately.
    /// </summary>
    void Persist(IChangeLog changeLog);

    void Persist(PublishChangeLog publishChangeLog);

    PublishChangeLog RetrievePublishChangeLog();

    /// <summary>
    /// Brings the local change history up to date for the given library.
    /// </summary>
    void SynchronizeLocalChangeHistory(IOperatingContext operatingContext, LibraryDco libraryDco);

    /// <summary>
    /// The entity, view and element pack lists are separate, so all three kinds can be undone in
    /// one call.
    /// </summary>
    void UndoLocalChanges(
      List<IEntityDefinition> entityDefinitionsWithUndoChanges, IOperatingContext operatingContext, LibraryDco libraryDco,
      List<IViewDefinition> viewDefinitionsWithUndoChanges, List<IViewElementPackDefinition> viewElementPackDefinitionsWithUndoChanges
    );

    /// <summary>
    /// Updates the project change history from the list of change histories specified.
    /// </summary>
    void UpdateProjectChangeHistory(
      IOperatingContext operatingContext, LibraryDco libraryDco, IEnumerable<IEditableComponent> pendingChanges,
      IEnumerable<Identifier> allPendingChangeIds, bool isInitializingProject = false
    );

    #endregion
  }
}
