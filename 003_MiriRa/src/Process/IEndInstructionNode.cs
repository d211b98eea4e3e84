namespace MiriRa.Process
{
    /// <summary>
    /// The instruction that returns from a process.
    /// </summary>
    public interface IEndInstructionNode : IInstructionNode
    {
    }
}
