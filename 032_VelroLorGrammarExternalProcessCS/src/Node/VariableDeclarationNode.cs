/*
 * A C# variable-declaration node whose GenerateSource returns null, so it adds no text itself.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class VariableDeclarationNode : VelroLor.Grammar.ExternalProcess.Node.VariableDeclarationNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
