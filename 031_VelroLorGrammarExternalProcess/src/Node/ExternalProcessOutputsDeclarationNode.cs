/*
 * Builds the AST node for the ExternalProcessOutputs block and keeps its list of variable
 * declarations.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class ExternalProcessOutputsDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Child 0 is the opening keyword, so the declarations are at index 1.
            this.VariableDeclarationsNode = (VariableDeclarationsNode)AddChild("External Process Outputs Body", treeNode.ChildNodes[1]);

            AsString = "External Process Outputs Declaration";
        }

        public VariableDeclarationsNode VariableDeclarationsNode { get; set; }
    }
}
