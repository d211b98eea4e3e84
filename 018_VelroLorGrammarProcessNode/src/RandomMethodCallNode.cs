/*
 * Captures a random-value call: the token text of child 1 is the method name, which also serves as
 * the node's display text, and child 2 becomes its single parameter value node.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RandomMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }
        public ParameterValueNode ParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            ParameterValueNode = AddChild("ParameterValue", treeNode.ChildNodes[2]) as ParameterValueNode;
            AsString = MethodName;
        }
    }
}
