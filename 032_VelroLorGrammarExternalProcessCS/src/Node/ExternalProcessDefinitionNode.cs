/*
 * A C# definition node that passes itself and the context to ExternalProcessWriter.OutputClass and
 * returns null. Any output comes from that writer, not from the returned string.
 */
using VelroLor.Grammar.ExternalProcess.CSharp.Writer;

namespace VelroLor.Grammar.ExternalProcess.CSharp.Node
{
    public class ExternalProcessDefinitionNode : VelroLor.Grammar.ExternalProcess.Node.ExternalProcessDefinitionNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            ExternalProcessWriter.OutputClass(sourceCodeContext, this);
            return null;
        }
    }
}
