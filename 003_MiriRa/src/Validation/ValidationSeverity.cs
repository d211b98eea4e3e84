/*
 * Validation severities combined as bit flags; AllItems is zero and sets no bit.
 */
using System;

namespace MiriRa.Validation
{
    [Flags]
    public enum ValidationSeverity
    {
        AllItems = 0x00000000,
        Error = 0x00000001,
        MissingItem = 0x00000002,
        Warning = 0x00000004,
        ToDo = 0x00000008,
    }
}
