/*
 * Builds the AST node for the body of an external process call, which holds only the variable
 * assignments taken from its first parse-tree child; no AsString label is set here.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteExternalProcessBodyNode : AstNodeBase<SourceCodeContext>
    {
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[0]);
        }
    }
}
