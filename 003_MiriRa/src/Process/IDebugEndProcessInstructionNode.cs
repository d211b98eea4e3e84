namespace MiriRa.Process
{
    /// <summary>
    /// The debugger hook written at the end of a process.
    /// </summary>
    public interface IDebugEndProcessInstructionNode : IInstructionNode
    {
    }
}
