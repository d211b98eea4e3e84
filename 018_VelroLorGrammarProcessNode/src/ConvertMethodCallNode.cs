/*
 * Holds a conversion call: the method name from child 1's token text and the value to convert from
 * child 2. The name also becomes the display string.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ConvertMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        #region Public Properties

        public string MethodName { get; set; }

        public ParameterValueNode ParameterValueNode { get; set; }

        #endregion Public Properties

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ParameterValueNode = (ParameterValueNode)AddChild("ParameterValue", treeNode.ChildNodes[2]);

            AsString = MethodName;
        }
    }
}
