/*
 * Builds the AST node for a debug call, storing the debug method's text and, when present, a plain
 * text first parameter and a simple parameter value node as the second.
 */
using Irony.Ast;
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DebugMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string DebugMethod { get; set; }

        public string FirstParameter { get; set; }

        public SimpleParameterValueNode SecondParameter { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.DebugMethod = treeNode.ChildNodes[1].FindTokenAndGetText();

            // Any count above 2 is taken to mean both children 2 and 3 exist; the first is kept as
            // raw text and the second as a node.
            if (treeNode.ChildNodes.Count > 2)
            {
                this.FirstParameter = treeNode.ChildNodes[2].FindTokenAndGetText();
                this.SecondParameter = (SimpleParameterValueNode)this.AddChild("Second Parameter", treeNode.ChildNodes[3]);
            }

            this.AsString = "Debug Method Call";
        }
    }
}
