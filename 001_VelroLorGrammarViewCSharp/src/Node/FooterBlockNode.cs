/*
 * Produces source for a footer block by handing the node and context to
 * PageClassWriter.GenerateSource.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.CSharp.Writer;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class FooterBlockNode : VelroLor.Grammar.View.Node.FooterBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return PageClassWriter.GenerateSource(this, sourceCodeContext);
        }
    }
}
