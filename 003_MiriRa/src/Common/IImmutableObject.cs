/*
 * Extends ICloneable with settable flags that mark an object as a clone or as immutable.
 */
using System;

namespace MiriRa.Common
{
  public interface IImmutableObject : ICloneable
  {
    #region Properties

    bool IsClone { get; set; }

    bool IsImmutable { get; set; }

    #endregion
  }
}
