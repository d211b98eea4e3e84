/*
 * Reads one search condition in one of three shapes chosen by the child count, and fills only the
 * properties that shape uses, leaving the rest null.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class SearchCriteriaExpressionNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode VariableNameNode { get; set; }
        public string BooleanOperator { get; set; }
        public InitializerValueNode VariableValueNode { get; set; }
        public BooleanMethodCallNode BooleanMethodCallNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // With one child, the whole condition is a boolean method call, so no operator or
            // value is stored.
            if (treeNode.ChildNodes.Count == 1)
            {
                BooleanMethodCallNode = AddChild("Boolean Method Call", treeNode.ChildNodes[0]) as BooleanMethodCallNode;
            }
            else if (treeNode.ChildNodes.Count == 2)
            {
                // With two children, the node holds an operator and a value but no variable name,
                // so VariableNameNode stays null.
                BooleanOperator = treeNode.ChildNodes[0].FindTokenAndGetText();
                VariableValueNode = AddChild("Variable Value", treeNode.ChildNodes[1]) as InitializerValueNode;
            }
            else
            {
                // Any other count is read as name, operator and value from children 0 to 2.
                VariableNameNode = AddChild("Variable Name", treeNode.ChildNodes[0]) as QualifiedNameNode;
                BooleanOperator = treeNode.ChildNodes[1].FindTokenAndGetText();
                VariableValueNode = AddChild("Variable Value", treeNode.ChildNodes[2]) as InitializerValueNode;
            }

            AsString = "Search Criteria Expression";
        }
    }
}
