/*
 * Holds a calendar math call: the operation name from the token text of child 1 and two parameter
 * values from children 2 and 3.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class CalendarMathMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public string MathOperation { get; set; }

        public ParameterValueNode FirstParameterValueNode { get; set; }

        public ParameterValueNode SecondParameterValueNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Child 0 is not read. The operation text doubles as the display string, so a tree
            // dump shows the operation rather than a fixed label.
            MathOperation = treeNode.ChildNodes[1].FindTokenAndGetText();
            FirstParameterValueNode = (ParameterValueNode)AddChild("First Parameter", treeNode.ChildNodes[2]);
            SecondParameterValueNode = (ParameterValueNode)AddChild("Second Parameter", treeNode.ChildNodes[3]);

            AsString = MathOperation;
        }
    }
}
