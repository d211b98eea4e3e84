/*
 * Declares view security operations. One derives authentication entities from an original and a
 * changed view, together with their entity lists and the changed element pack; the other two
 * switch element-level security on or off across an operating context.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.View;

namespace MiriRa.Change
{
  public interface IViewSecurityService
  {
    #region Methods

    IEnumerable<IEntityDefinition> CreateViewAuthentication(
      IViewDefinition originalDefinition, IViewDefinition changedDefinition, List<IEntityDefinition> originalEntities,
      List<IEntityDefinition> changedEntities, IViewElementPackDefinition changedElementPack, IOperatingContext operatingContext
    );

    void DisableAllViewElementLevelSecurity(IOperatingContext operatingContext);

    void EnableAllViewElementLevelSecurity(IOperatingContext operatingContext);

    #endregion
  }
}
