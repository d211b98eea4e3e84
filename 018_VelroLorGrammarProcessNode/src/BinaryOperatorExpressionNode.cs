/*
 * Builds the AST node for a binary operator expression: a left operand, an operator token and a
 * right operand. Each operand is a ComplexBinaryOperandNode that may itself hold another
 * expression, so expressions nest recursively.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BinaryOperatorExpressionNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public ComplexBinaryOperandNode LeftOperand { get; set; }

        public ComplexBinaryOperandNode RightOperand { get; set; }

        public string BinaryOperator { get; set; }

        public string BinaryOperatorType { get; set; }
        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            LeftOperand = (ComplexBinaryOperandNode) AddChild("Binary Expression Operand", treeNode.ChildNodes[0]);
            // The operator child gives two values: its first token's text, which also becomes the
            // display string, and its string form, kept as BinaryOperatorType. Children must come
            // in the order left, operator, right.
            BinaryOperator = treeNode.ChildNodes[1].FindTokenAndGetText();
            BinaryOperatorType = treeNode.ChildNodes[1].ToString();
            RightOperand = (ComplexBinaryOperandNode) AddChild("Binary Expression Operand", treeNode.ChildNodes[2]);

            AsString = BinaryOperator;
        }
    }
}
