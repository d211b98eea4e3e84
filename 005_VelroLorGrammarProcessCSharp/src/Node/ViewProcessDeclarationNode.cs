/*
 * Leaves all source generation for a view process declaration to ProcessDeclarationWriter.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Process.CSharp.Writer;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ViewProcessDeclarationNode : Process.Node.ViewProcessDeclarationNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return ProcessDeclarationWriter.GenerateSource( sourceCodeContext, this );
        }
    }
}
