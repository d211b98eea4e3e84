namespace MiriRa.Process
{
    /// <summary>
    /// The instruction that opens a process.
    /// </summary>
    public interface IStartInstructionNode : IInstructionNode
    {
    }
}
