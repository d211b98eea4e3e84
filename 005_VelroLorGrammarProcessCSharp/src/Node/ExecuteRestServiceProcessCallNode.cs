/*
 * Generates a REST service process call by delegating to ExecuteServiceProcessCallWriter with this
 * node and its REST service reference qualified name.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ExecuteRestServiceProcessCallNode : Process.Node.ExecuteRestServiceProcessCallNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return ExecuteServiceProcessCallWriter.GenerateSource(sourceCodeContext, this, QualifiedNameNode.RestServiceReferenceQualifiedName);
        }
    }
}
