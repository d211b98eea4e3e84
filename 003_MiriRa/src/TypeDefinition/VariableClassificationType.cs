using System;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Flags that qualify a variable beyond its type. Each value is one bit, so they combine, e.g.
    /// ReadOnly | Static gives 0x05.
    /// </summary>
    [Flags]
    public enum VariableClassificationType
    {
        /// <summary>
        /// Zero means no classification. HasFlag(None) is always true, so test for it by equality.
        /// </summary>
        None = 0x00,
        ReadOnly = 0x01,
        Pinned = 0x02,
        Static = 0x04,
        Locked = 0x08,
        SerializedViewElement = 0x10,
        External = 0x20,
        Lookup = 0x40,
        IdentityToken = 0x80,
        Nested = 0x100,
        Internal = 0x200,
    }
}
