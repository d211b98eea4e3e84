/*
 * Reads an element pack declaration. The type and name come as token text from children one and
 * two, followed by an identifier child node and a set of variable assignments.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewElementPackDeclarationNode : ViewDeclarationAstNode
    {
        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableType = treeNode.ChildNodes[1].FindTokenAndGetText();
            VariableName = treeNode.ChildNodes[2].FindTokenAndGetText();
            ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[3]);
            // The assignments' dependencies stay on VariableAssignmentsNode; an enclosing block
            // body records only this node's VariableType.
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[4]);

            AsString = "View Element Pack Declaration";
        }
    }
}
