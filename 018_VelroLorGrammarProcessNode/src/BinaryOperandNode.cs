/*
 * Builds the AST node for one operand of a binary expression from an Irony parse-tree node. It
 * holds either a parameter value or a parenthesized operand, whichever form the grammar matched,
 * and ComplexBinaryOperandNode wraps it.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BinaryOperandNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public ParameterValueNode ParameterValueNode { get; set; }

        public ParenthesizedOperandNode ParenthesizedOperandNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Only the first child is read, and its string form picks the branch. If it names
            // neither form, both properties stay null and the node still gets its display string.
            switch (treeNode.ChildNodes[0].ToString())
            {
                case "parameter_value":
                    ParameterValueNode = (ParameterValueNode)AddChild("Parameter Value", treeNode.ChildNodes[0]);
                    break;

                case "parenthesized_operand":
                    ParenthesizedOperandNode = (ParenthesizedOperandNode)AddChild("Parenthesized Operand", treeNode.ChildNodes[0]);
                    break;
            }

            AsString = "Binary Operand";
        }
    }
}
