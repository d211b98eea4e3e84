/*
 * Flags for classifying a variable, combined bitwise. Each named value after None sets one
 * distinct bit, from 0x01 up to 0x2000000, so any mix can be stored together. For example,
 * ReadOnly | Static gives 0x05. None is zero, so it means no flags are set and cannot be tested
 * for as a bit.
 */
using System;

namespace MiriRa.TypeDefinition
{
    [Flags]
    public enum VariableClassificationType
    {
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
        Backing = 0x400,
        Context = 0x800,
        EnumerableList = 0x1000,
        FormElement = 0x2000,
        InputOrOutput = 0x4000,
        IsRemotable = 0x8000,
        IsSystemProvided = 0x10000,
        List = 0x20000,
        OnceCreated = 0x40000,
        PersistKey = 0x80000,
        Public = 0x100000,
        Reference = 0x200000,
        ReturnFromAction = 0x400000,
        Transient = 0x800000,
        ValidationInfo = 0x1000000,
        Validations = 0x2000000,
    }
}
