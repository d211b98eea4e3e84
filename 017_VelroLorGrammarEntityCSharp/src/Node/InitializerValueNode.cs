/*
 * Emits the initializer's literal value verbatim as its generated source text.
 */
namespace VelroLor.Grammar.Entity.CSharp.Node
{
    public class InitializerValueNode : VelroLor.Grammar.Entity.Node.InitializerValueNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            return LiteralValue;
        }
    }
}
