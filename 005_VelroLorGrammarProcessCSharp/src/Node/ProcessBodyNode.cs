/*
 * Generates a process body as the source of its block body, passing the same context through
 * without copying it.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessBodyNode : Process.Node.ProcessBodyNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return this.BlockBodyNode.GenerateSource(sourceCodeContext);
        }
    }
}
