/*
 * Hands query generation for a not-exists lookup to ComplexQueryWriter, passing this node so the
 * writer reads its parts.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class NotExistQueryLookupMethodCallNode : Process.Node.NotExistQueryLookupMethodCallNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return ComplexQueryWriter.GenerateSource( sourceCodeContext, this );
        }
    }
}
