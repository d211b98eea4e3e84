/*
 * Builds the AST node for a date math call, taking the operation's text from child 1 and two
 * parameter values from children 2 and 3; child 0 is not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DateMathMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MathOperation { get; set; }

        public ParameterValueNode FirstParameterValueNode { get; set; }

        public ParameterValueNode SecondParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.MathOperation = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.FirstParameterValueNode = (ParameterValueNode)this.AddChild("First Parameter", treeNode.ChildNodes[2]);
            this.SecondParameterValueNode = (ParameterValueNode)this.AddChild("Second Parameter", treeNode.ChildNodes[3]);

            // Tree views show the operation text here instead of a fixed label.
            this.AsString = this.MathOperation;
        }
    }
}
