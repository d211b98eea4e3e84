/*
 * Builds a variable assignment from a three-part parse node: the name from child 0, a cast from
 * child 1 and the value from child 2.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode VariableNameNode { get; set; }
        public VariableCastNode VariableCastNode { get; set; }
        public InitializerValueNode InitializerValueNode { get; set; }
        public bool IsConvertToIdString { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableNameNode = (QualifiedNameNode) AddChild("Variable Name", treeNode.ChildNodes[0]);
            VariableCastNode = (VariableCastNode) AddChild("Variable Cast", treeNode.ChildNodes[1]);
            InitializerValueNode = (InitializerValueNode) AddChild("Variable Value", treeNode.ChildNodes[2]);
            // The convert-to-ID flag is copied from the value node so the assignments list can
            // test it directly. It is read once here, so later changes on the value node do not
            // carry over.
            IsConvertToIdString = InitializerValueNode.IsConvertToIdString;
            AsString = "Variable Assignment";
        }
    }
}
