/*
 * Returns the inner complex operand's generated source, adding no parentheses of its own.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ParenthesizedOperandNode : Process.Node.ParenthesizedOperandNode
    {
        public override string GenerateSource( SourceCodeContext sourceCodeContext )
        {
            return this.ComplexBinaryOperandNode.GenerateSource( sourceCodeContext );
        }
    }
}
