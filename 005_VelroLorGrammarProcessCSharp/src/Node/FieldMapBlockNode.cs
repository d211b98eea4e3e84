/*
 * Generates a field map block by returning its parameters node's text. It passes the same context,
 * so the tab decrease done there is also seen by the caller.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Process.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class FieldMapBlockNode : Process.Node.FieldMapBlockNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return FieldMapParametersNode.GenerateSource(sourceCodeContext);
        }
    }
}
