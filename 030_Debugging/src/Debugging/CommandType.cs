/*
 * Names each kind of debugger message by a fixed number; several requests, such as Attach and
 * InspectObject, have a matching Response kind.
 */
namespace Debugging
{
    internal enum CommandType
    {
        /// <summary>
        /// Zero is the default enum value, so an unset command type reads as Unknown.
        /// </summary>
        Unknown = 0,
        Attach = 1,
        AttachResponse = 2,
        Continue = 3,
        CurrentInstruction = 4,
        Detach = 5,
        SetBreakpoints = 6,
        RemoveBreakpoints = 7,
        StepForward = 8,
        InspectObject = 9,
        InspectObjectResponse = 10,
        GetMemberValue = 11,
        GetMemberValueResponse = 12,
        GetScopeVariables = 13,
        GetScopeVariablesResponse = 14,
        Shutdown = 15,
        RunToInstruction = 16,
        SessionEnded = 17,
        StepOut = 18,
        KeepAlive = 19,
    }
}
