/*
 * Generates an exist-query lookup call by passing the context and this node to ComplexQueryWriter
 * and returning its text.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.CSharp.Writer;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExistQueryLookupMethodCallNode : Process.Node.ExistQueryLookupMethodCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return ComplexQueryWriter.GenerateSource(sourceCodeContext, this);
        }
    }
}
