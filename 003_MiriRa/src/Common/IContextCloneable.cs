/*
 * Cloning that takes an operating context and returns an untyped object.
 */
using MiriRa.BoundedContext;

namespace MiriRa.Common
{
  public interface IContextCloneable
  {
    #region Methods

    object Clone(IOperatingContext operatingContext);

    #endregion
  }
}
