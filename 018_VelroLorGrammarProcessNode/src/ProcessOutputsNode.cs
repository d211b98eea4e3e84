/*
 * Builds the AST node for a process's outputs, holding the output variable declarations taken from
 * parse child 0.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessOutputsNode : AstNodeBase<SourceCodeContext>
    {
        public VariableDeclarationsNode OutputVariableDeclarationsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Only child 0 is read. An empty parse node throws on the index.
            OutputVariableDeclarationsNode = (VariableDeclarationsNode)AddChild("Output Variable Declarations", treeNode.ChildNodes[0]);
            this.AsString = "Process Output";
        }
    }
}
