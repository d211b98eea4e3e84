/*
 * A C# declaration node whose GenerateSource returns null, so it adds no source text itself.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class ExternalProcessDeclarationNode : VelroLor.Grammar.ExternalProcess.Node.ExternalProcessDeclarationNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
