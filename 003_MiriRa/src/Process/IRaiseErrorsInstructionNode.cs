namespace MiriRa.Process
{
    /// <summary>
    /// The instruction that raises the collected validation errors.
    /// </summary>
    public interface IRaiseErrorsInstructionNode : IInstructionNode
    {
    }
}
