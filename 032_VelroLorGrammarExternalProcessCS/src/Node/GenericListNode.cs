/*
 * A C# generic-list node whose GenerateSource returns null, so it adds no text itself.
 */
namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class GenericListNode : VelroLor.Grammar.ExternalProcess.Node.GenericListNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return null;
        }
    }
}
