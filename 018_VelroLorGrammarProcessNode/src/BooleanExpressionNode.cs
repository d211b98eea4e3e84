/*
 * Holds a two-operand comparison: two simple parameter values around an operator token. Subclasses
 * turn these parts into text through RetreiveIl and GenerateSourceStringValue.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class BooleanExpressionNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public abstract string RetreiveIl(SourceCodeContext sourceCodeContext);
        public abstract string GenerateSourceStringValue(SourceCodeContext sourceCodeContext);

        public SimpleParameterValueNode FirstBooleanExpressionOperandNode { get; set; }

        public string BooleanOperator { get; set; }

        public SimpleParameterValueNode SecondBooleanExpressionOperandNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // The operands sit at children 0 and 2 and the operator at child 1. The operator is
            // read from its first token's text, which also serves as the node's display string.
            FirstBooleanExpressionOperandNode = (SimpleParameterValueNode)AddChild("First Boolean Expression Operand", treeNode.ChildNodes[0]);
            SecondBooleanExpressionOperandNode = (SimpleParameterValueNode)AddChild("Second Boolean Expression Operand", treeNode.ChildNodes[2]);

            BooleanOperator = treeNode.ChildNodes[1].FindTokenAndGetText();

            AsString = BooleanOperator;
        }
    }
}
