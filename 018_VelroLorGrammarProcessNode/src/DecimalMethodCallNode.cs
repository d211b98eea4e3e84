/*
 * Builds the AST node for a decimal method call with one required parameter value at child 2 and
 * an optional second one at child 3.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DecimalMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }

        public ParameterValueNode FirstParameterValueNode { get; set; }

        public ParameterValueNode SecondParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.FirstParameterValueNode = (ParameterValueNode)this.AddChild("First Parameter", treeNode.ChildNodes[2]);

            // The second parameter is read only when there are exactly 4 children; with 3
            // children, or with more than 4, it stays null.
            if (treeNode.ChildNodes.Count == 4)
            {
                this.SecondParameterValueNode = (ParameterValueNode)this.AddChild("Second Parameter", treeNode.ChildNodes[3]);
            }

            this.AsString = this.MethodName;
        }
    }
}
