/*
 * Usage-kind bits; Default 7 is Access|Assign|InstantiatedWithFixedConstructorSignature (1+2+4),
 * which leaves out 8.
 */
using System;
namespace Renravel.Common.Attribute
{
  [Flags]
  [Serializable]
  public enum ImplicitUseKindFlags
  {
    Default = 7,
    [UsedImplicitly] Access = 1,
    [UsedImplicitly] Assign = 2,
    [UsedImplicitly] InstantiatedWithFixedConstructorSignature = 4,
    [UsedImplicitly] InstantiatedNoFixedConstructorSignature = 8,
  }
}
