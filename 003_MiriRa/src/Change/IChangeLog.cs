/*
 * Declares a change log as a model definition that holds model change sets and is typed as local
 * or project. Change sets are added and removed one at a time, and the latest set is exposed
 * directly. UpdateChangeSetsFrom takes sets from another source under an operating context and
 * library, and GetWorkingChangeSet uses the same pair of arguments.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Change
{
  public interface IChangeLog :
    IModelDefinition
  {
    #region Properties

    ChangeLogType ChangeLogType { get; }

    ModelChangeSet LastModelChangeSet { get; }

    /// <summary>
    /// IOrderedEnumerable lets callers chain ThenBy onto the existing order.
    /// </summary>
    IOrderedEnumerable<ModelChangeSet> OrderedChangeSets { get; }

    #endregion

    #region Methods

    void AddChangeSet(ModelChangeSet modelChangeSet);

    ModelChangeSet GetWorkingChangeSet(IOperatingContext operatingContext, LibraryDco libraryDco);

    void RemoveChangeSet(ModelChangeSet modelChangeSet);

    void UpdateChangeSetsFrom(
      IEnumerable<ModelChangeSet> sourceChangeSets, IOperatingContext operatingContext, LibraryDco libraryDco
    );

    #endregion
  }
}
