namespace MiriRa.Process
{
    /// <summary>
    /// The debugger hook written at the start of a process.
    /// </summary>
    public interface IDebugBeginProcessInstructionNode : IInstructionNode
    {
    }
}
