/*
 * Builds the AST node for a date method call that takes zero, one or two parameter values, chosen
 * by how many children the parse node has.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DateMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }

        public ParameterValueNode FirstParameterValueNode { get; set; }

        public ParameterValueNode SecondParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();

            // The child count picks the shape: 2 children means no parameters, 3 gives only the
            // first, and 4 gives both; with 5 or more only the first is read.
            if (treeNode.ChildNodes.Count >= 3)
            {
                this.FirstParameterValueNode = (ParameterValueNode)this.AddChild("Parameter Value", treeNode.ChildNodes[2]);
            }

            if (treeNode.ChildNodes.Count == 4)
            {
                this.SecondParameterValueNode = (ParameterValueNode)this.AddChild("Parameter Value", treeNode.ChildNodes[3]);
            }

            this.AsString = this.MethodName;
        }
    }
}
