/*
 * Wraps a reversal process declaration from child 0 together with its process outputs from child
 * 1.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ReversalProcessDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public ReversalProcessDeclarationNode ReversalProcessDeclarationNode { get; set; }
        public ProcessOutputsNode ProcessOutputsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            // An empty parse node skips all setup, including base.Init, and leaves both properties
            // null with no display text; a non-empty node must have at least two children.
            if (treeNode.ChildNodes.Count > 0)
            {
                base.Init(context, treeNode);
                ReversalProcessDeclarationNode = AddChild("Process Declaration", treeNode.ChildNodes[0]) as ReversalProcessDeclarationNode;
                ProcessOutputsNode = AddChild("Process Outputs", treeNode.ChildNodes[1]) as ProcessOutputsNode;
                AsString = "Reversal Process Definition";
            }
        }
    }
}
