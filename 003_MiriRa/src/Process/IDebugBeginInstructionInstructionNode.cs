namespace MiriRa.Process
{
    /// <summary>
    /// The debugger hook written before each translated shape.
    /// </summary>
    public interface IDebugBeginInstructionInstructionNode : IInstructionNode
    {
    }
}
