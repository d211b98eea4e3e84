/*
 * Builds the C# text for one operand of a binary expression by appending, in order, the parameter
 * value's source and then the parenthesized operand's source.
 */
namespace VelroLor.Grammar.Process.CSharp.Node {
    using System.IO;

    public class BinaryOperandNode : Process.Node.BinaryOperandNode {

        public override string GenerateSource(SourceCodeContext sourceCodeContext) {
            var strWriter = new StringWriter();

            if (ParameterValueNode != null) {
                strWriter.Write(ParameterValueNode.GenerateSource(sourceCodeContext));
            }
            // Wrapping in "( " and " )" keeps the inner expression's own precedence; if both parts
            // are null the operand becomes an empty string.
            if (ParenthesizedOperandNode != null) {
                strWriter.Write("( ");
                strWriter.Write(ParenthesizedOperandNode.GenerateSource(sourceCodeContext));
                strWriter.Write(" )");
            }
            return strWriter.ToString();
        }
    }
}
