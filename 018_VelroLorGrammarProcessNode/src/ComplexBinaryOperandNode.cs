/*
 * Holds one side of a binary operator expression: either a plain BinaryOperandNode or a nested
 * BinaryOperatorExpressionNode. This lets an operand be a whole expression, so expressions nest to
 * any depth.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ComplexBinaryOperandNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public BinaryOperandNode BinaryOperandNode { get; set; }
        public BinaryOperatorExpressionNode BinaryOperatorExpressionNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The string form of the first child chooses the branch. A form that matches neither
            // case sets neither property, so callers have to check both for null.
            switch (treeNode.ChildNodes[0].ToString())
            {
                case "binary_operand":
                    BinaryOperandNode = (BinaryOperandNode) AddChild("Binary Operand", treeNode.ChildNodes[0]);
                    break;

                case "binary_operator_expression":
                    BinaryOperatorExpressionNode = (BinaryOperatorExpressionNode) AddChild("Binary Operator Expression", treeNode.ChildNodes[0]);
                    break;
            }

            AsString = "Complex Binary Operand";
        }
    }
}
