/*
 * Renders a binary operand by delegating to whichever child is set, preferring BinaryOperandNode
 * over BinaryOperatorExpressionNode.
 */
using VelroLor.Grammar.Common.CodeContext;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.CSharp.Node
{
    public class ComplexBinaryOperandNode : global::VelroLor.Grammar.Process.Node.ComplexBinaryOperandNode
    {
        public override string GenerateSource(SourceCodeContext sourceCodeContext)
        {
            // Each child is cast to AstNodeBase<SourceCodeContext> to reach its GenerateSource.
            if (this.BinaryOperandNode != null)
            {
                var BinaryOperandNode = this.BinaryOperandNode as AstNodeBase<SourceCodeContext>;
                return BinaryOperandNode.GenerateSource(sourceCodeContext);
            }
            else if (this.BinaryOperatorExpressionNode != null)
            {
                var BinaryOperatorExpressionNode = this.BinaryOperatorExpressionNode as AstNodeBase<SourceCodeContext>;
                return BinaryOperatorExpressionNode.GenerateSource(sourceCodeContext);
            }

            // With neither child set, the operand contributes an empty string.
            return string.Empty;
        }
    }
}
