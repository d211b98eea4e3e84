/*
 * Renders a region block by handing this node and the context to PageClassWriter, which produces
 * the whole text.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.View.CSharp.Writer;

namespace VelroLor.Grammar.View.CSharp.Node
{
    public class RegionBlockNode : VelroLor.Grammar.View.Node.RegionBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return PageClassWriter.GenerateSource(this, sourceCodeContext);
        }
    }
}
