namespace MiriRa.Process
{
    /// <summary>
    /// Marks the instruction nodes built on InstructionNodeBase.
    /// </summary>
    public interface IInstructionNodeBase
    {
    }
}
