/*
 * Delegates process declaration output to ProcessDeclarationWriter, passing this node so the
 * writer reads its parts.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ProcessDeclarationNode : Process.Node.ProcessDeclarationNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return ProcessDeclarationWriter.GenerateSource( sourceCodeContext, this );
        }
    }
}
