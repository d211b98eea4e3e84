/*
 * Declares a model definition that names its base model and can find its descendants within an
 * operating context.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;

namespace MiriRa.Common
{
  public interface IInheritanceModel :
    IModelDefinition
  {
    #region Properties

    IModelDefinition BaseModel { get; }

    #endregion

    #region Methods

    IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext);

    #endregion
  }
}
