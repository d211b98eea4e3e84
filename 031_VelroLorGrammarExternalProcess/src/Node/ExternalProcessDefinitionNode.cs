/*
 * Builds the root AST node of an external-process definition and exposes its three sections, the
 * declaration, the inputs and the outputs, as typed properties.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class ExternalProcessDefinitionNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Children are cast by position to match the definition rule's order, so reordering
            // that rule changes what each index holds and makes these casts fail.
            ExternalProcessDeclarationNode = (ExternalProcessDeclarationNode)AddChild("External Process Declaration", treeNode.ChildNodes[0]);
            ExternalProcessInputsDeclarationNode = (ExternalProcessInputsDeclarationNode)AddChild("External Process Inputs Declaration", treeNode.ChildNodes[1]);
            ExternalProcessOutputsDeclarationNode = (ExternalProcessOutputsDeclarationNode)AddChild("External Process Outputs Declaration", treeNode.ChildNodes[2]);

            AsString = "External Process Definition";
        }

        public ExternalProcessDeclarationNode ExternalProcessDeclarationNode { get; set; }
        public ExternalProcessInputsDeclarationNode ExternalProcessInputsDeclarationNode { get; set; }
        public ExternalProcessOutputsDeclarationNode ExternalProcessOutputsDeclarationNode { get; set; }
    }
}
