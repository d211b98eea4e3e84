/*
 * Serializable branch kind. Undefined is declared first, so it is the default value.
 */
#region

using System;

#endregion

namespace MiriRa.Process
{
    [Serializable]
    public enum BooleanDecisionBranchType
    {
        Undefined,
        IfBranch,
        ElseBranch
    }
}
