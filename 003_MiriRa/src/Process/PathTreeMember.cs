namespace MiriRa.Process
{
    /// <summary>
    /// An entry of a <see cref="ProcessNodePathTree"/>: a node on the path or a branching sub tree.
    /// </summary>
    internal abstract class PathTreeMember
    {
    }
}
