namespace MiriRa.Process
{
    /// <summary>
    /// A process node that opens a variable scope of its own for the nodes after it.
    /// </summary>
    public interface IScopedProcessNode : IProcessNode
    {
    }
}
