namespace MiriRa.Process
{
    /// <summary>
    /// The branch taken when the preceding conditions were false.
    /// </summary>
    public interface IConditionalElseInstructionNode : IInstructionNode
    {
    }
}
