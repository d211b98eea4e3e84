/*
 * Builds a validation check from a parse node: the check name comes from child 1's token, variable
 * assignments from child 2 and a test block from child 3.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ValidationCheckNode : AstNodeBase<SourceCodeContext>
    {
        public string ValidationCheckName { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public ValidationTestBlockNode ValidationTestBlockNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ValidationCheckName = treeNode.ChildNodes[1].FindTokenAndGetText();
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[2]);
            ValidationTestBlockNode = (ValidationTestBlockNode) AddChild("Execution Block", treeNode.ChildNodes[3]);
            // The test block's own Init does not set this name, so it is pushed down here after
            // AddChild returns.
            ValidationTestBlockNode.ValidationCheckName = ValidationCheckName;
            AsString = "Validation Check";
        }
    }
}
