/*
 * Generic descendant lookup for any inheritable type, scoped by an operating context.
 * FindDescendants and FindDirectDescendants each have an overload with an inclusive flag. The
 * interface leaves it to implementations what the shorter overloads use for that flag.
 */
using System.Collections.Generic;
using MiriRa.BoundedContext;

namespace MiriRa.Common
{
  public interface IInheritanceService<TInheritable>
  {
    #region Methods

    IEnumerable<TInheritable> FindDescendants(TInheritable baseType, IOperatingContext operatingContext);

    IEnumerable<TInheritable> FindDescendants(TInheritable baseType, IOperatingContext operatingContext, bool inclusive);

    IEnumerable<TInheritable> FindDirectDescendants(TInheritable baseType, IOperatingContext operatingContext);

    IEnumerable<TInheritable> FindDirectDescendants(TInheritable baseType, IOperatingContext operatingContext, bool inclusive);

    #endregion
  }
}
