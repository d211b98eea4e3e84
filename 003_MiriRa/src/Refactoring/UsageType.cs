using System;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Flags, so values combine; for example Self | Reference is 12. None is 0 and means no
    /// relation.
    /// </summary>
    [Flags]
    public enum UsageType
    {
        None = 0,
        Ancestor = 1,
        Descendant = 2,
        Reference = 4,
        Self = 8
    }
}
