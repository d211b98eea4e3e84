/*
 * A C# inputs-declaration node whose GenerateSource override returns null, so it adds no text of
 * its own.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class ExternalProcessInputsDeclarationNode : VelroLor.Grammar.ExternalProcess.Node.ExternalProcessInputsDeclarationNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
