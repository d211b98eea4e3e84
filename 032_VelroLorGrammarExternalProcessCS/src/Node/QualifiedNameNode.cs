/*
 * A C# qualified-name node whose GenerateSource returns null, so it adds no text itself.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class QualifiedNameNode : VelroLor.Grammar.ExternalProcess.Node.QualifiedNameNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
