/*
 * Builds the AST node for the ExternalProcessInputs block and keeps its list of variable
 * declarations.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class ExternalProcessInputsDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Child 0 is the opening keyword, so the declarations are at index 1.
            this.VariableDeclarationsNode = (VariableDeclarationsNode)AddChild("External Process Inputs Body", treeNode.ChildNodes[1]);

            AsString = "External Process Inputs Declaration";
        }

        public VariableDeclarationsNode VariableDeclarationsNode { get; set; }
    }
}
