/*
 * A C# outputs-declaration node whose GenerateSource override returns null, so it adds no text of
 * its own.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class ExternalProcessOutputsDeclarationNode : VelroLor.Grammar.ExternalProcess.Node.ExternalProcessOutputsDeclarationNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
