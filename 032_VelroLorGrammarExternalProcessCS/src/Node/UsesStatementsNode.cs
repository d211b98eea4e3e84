/*
 * A C# uses-statements container whose GenerateSource returns null, so it adds no text itself.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class UsesStatementsNode : VelroLor.Grammar.ExternalProcess.Node.UsesStatementsNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
