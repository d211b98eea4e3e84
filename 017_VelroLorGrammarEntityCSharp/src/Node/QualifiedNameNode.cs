/*
 * Generates source for a qualified name as its fully qualified name text, with no change.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class QualifiedNameNode : VelroLor.Grammar.Entity.Node.QualifiedNameNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return QualifiedName.FullyQualifiedName;
        }
    }
}
