/*
 * Produces source for a header block by handing the node and context to
 * PageClassWriter.GenerateSource.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.CSharp.Writer;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class HeaderBlockNode : VelroLor.Grammar.View.Node.HeaderBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return PageClassWriter.GenerateSource(this, sourceCodeContext);
        }
    }
}
