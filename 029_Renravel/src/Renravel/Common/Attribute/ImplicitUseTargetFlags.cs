/*
 * Target bits; Default and Itself share the value 1, and WithMembers 3 is Itself|Members (1+2).
 */
using System;
namespace Renravel.Common.Attribute
{
  [Flags]
  [Serializable]
  public enum ImplicitUseTargetFlags
  {
    Default = 1,
    [UsedImplicitly] Itself = 1,
    [UsedImplicitly] Members = 2,
    [UsedImplicitly(ImplicitUseTargetFlags.Default)] WithMembers = 3,
  }
}
