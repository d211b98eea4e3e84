/*
 * Flags classifying a process. Each member except Unknown is a distinct power of two, from Entity
 * at 1 to UserInterface at 8388608, so members combine with bitwise OR; for example, Entity |
 * Service is 4097. Unknown is 0, so HasFlag(Unknown) is always true; test for it with equality
 * instead.
 */
using System;

namespace MiriRa.Process
{
    [Flags]
    public enum ProcessClassificationType
    {
        Unknown = 0,
        Entity = 1,
        View = 2,
        ViewElement = 4,
        ViewElementPack = 8,
        Redo = 16,
        Reversal = 32,
        EventHandler = 64,
        Upload = 128,
        Initialization = 256,
        DataTransfer = 512,
        CreateInvocationProcess = 1024,
        ReadInvocationProcess = 2048,
        Service = 4096,
        Display = 8192,
        Language = 16384,
        WriteToEntity = 32768,
        ReadFromEntity = 65536,
        ActionProcess = 131072,
        Api = 262144,
        EventMappings = 524288,
        HeaderEvents = 1048576,
        QueryService = 2097152,
        Representational = 4194304,
        UserInterface = 8388608
    }
}
