/*
 * Flags whose values are powers of two from 1 to 16384, plus None as zero, so kinds combine; for
 * example, Reference | Self is 4 + 8 = 12.
 */
using System;

namespace MiriRa.Refactoring
{
    [Flags]
    public enum UsageType
    {
        None = 0,
        Ancestor = 1,
        Descendant = 2,
        Reference = 4,
        Self = 8,
        Definition = 16,
        Explicit = 32,
        InheritedRuntime = 64,
        Legacy = 128,
        Process = 256,
        ReferenceDescendant = 512,
        ReverseStandardAssociationsOnly = 1024,
        Runtime = 2048,
        Type = 4096,
        ExternalProcessUsage = 8192,
        Simple = 16384
    }
}
