namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// Binds the shared qualified-name node to this grammar's SourceCodeContext.
    /// </summary>
    public abstract class QualifiedNameNode : VelroLor.Grammar.Common.Node.QualifiedNameNode<SourceCodeContext>
    {
    }
}
