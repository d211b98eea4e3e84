namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;

    /// <summary>
    /// Qualified name segments are a collection of qualified name segment nodes.
    /// </summary>
    public abstract class QualifiedNameSegmentsNode : QualifiedNameSegmentsNode<SourceCodeContext>
    {
    }
}
