/*
 * Builds the AST node for a process's inputs, taking the input annotations from parse child 0 and
 * the input variable declarations from child 1.
 */
namespace VelroLor.Grammar.Process.Node
{
    using VelroLor.Grammar.Common;
    using VelroLor.Grammar.Common.Node;
    using Irony.Ast;
    using Irony.Parsing;

    public abstract class ProcessInputsNode : AstNodeBase<SourceCodeContext>
    {
        public InputAnnotationsNode InputAnnotationsNode { get; set; }

        public VariableDeclarationsNode InputVariableDeclarationsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Both children are required. A missing one throws on the index, and a node of the
            // wrong type fails the cast.
            this.InputAnnotationsNode = (InputAnnotationsNode)AddChild("Input Annotations", treeNode.ChildNodes[0]);
            this.InputVariableDeclarationsNode = (VariableDeclarationsNode)AddChild("Input Variable Declarations", treeNode.ChildNodes[1]);
            this.AsString = "Process Inputs";
        }
    }
}
