namespace VelroLor.Grammar.DataTransfer.Node
{
    using Common.Node;

    /// <summary>
    /// Namespace that contains the fully qualified name of the defined namespace.
    /// <qualified_name>
    ///  := <qualified_name_segments>
    /// <qualified_name_segments>
    ///  := <qualified_name_segment>
    /// <qualified_name_segment>
    ///  := identifier
    ///  | identifier += == identifier
    ///  | identifier += == keyword
    /// </summary>
    public abstract class QualifiedNameNode : QualifiedNameNode<SourceCodeContext>
    {
    }
}
