/*
 * Builds the AST node for a maximum-results clause, holding the limit as a simple parameter value
 * taken from parse child 1.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class MaximumNumberOfResultsNode : AstNodeBase<SourceCodeContext>
    {
        public SimpleParameterValueNode SimpleParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // An empty parse node leaves SimpleParameterValueNode null. Otherwise index 1 is read
            // and child 0 is not used.
            if (treeNode.ChildNodes.Count > 0)
            {
                SimpleParameterValueNode = (SimpleParameterValueNode)AddChild("Simple Parameter Value", treeNode.ChildNodes[1]);
            }
            this.AsString = "Maximum Results";
        }
    }
}
