namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;

    /// <summary>
    /// Qualified name segment is an identifier, which is basically a variable name, but we want
    /// it as its own node for interpretation.
    ///  identifier
    ///  | identifier += == identifier
    ///  | identifier += == keyword
    /// </summary>
    public abstract class QualifiedNameSegmentNode : QualifiedNameSegmentNode<SourceCodeContext>
    {
    }
}
