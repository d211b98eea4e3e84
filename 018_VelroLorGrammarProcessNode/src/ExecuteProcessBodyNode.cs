/*
 * Builds the AST node for a process call body: child 0 becomes the variable assignments and child
 * 1 the validation result handler. Both are required, so a body with fewer than two children
 * throws when indexed.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteProcessBodyNode : AstNodeBase<SourceCodeContext>
    {
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public ValidationResultHandlerNode ValidationResultHandlerNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[0]);
            ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler", treeNode.ChildNodes[1]);
            AsString = "Execute Process Body";
        }
    }
}
