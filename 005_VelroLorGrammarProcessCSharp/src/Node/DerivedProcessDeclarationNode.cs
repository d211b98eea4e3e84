/*
 * Hands source generation for a derived process declaration to ProcessDeclarationWriter, passing
 * the node itself so the writer can read its parts.
 */
using VelroLor.Grammar.Process.CSharp.Writer;


namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class DerivedProcessDeclarationNode : Process.Node.DerivedProcessDeclarationNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return ProcessDeclarationWriter.GenerateSource( sourceCodeContext, this );
        }
    }
}
