/*
 * Builds the AST node for the ExternalProcess ... EndExternalProcess block, keeping the process's
 * qualified name and its body as child nodes.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class ExternalProcessDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Index 0 is the ExternalProcess keyword, so the name is child 1 and the body child 2;
            // the closing keyword is not read.
            ExternalProcessQualifiedName = (QualifiedNameNode)AddChild("External Process Qualified Name", treeNode.ChildNodes[1]);
            ExternalProcessDeclarationBodyNode = (ExternalProcessDeclarationBodyNode)AddChild("External Process Body", treeNode.ChildNodes[2]);

            AsString = "External Process Declaration";
        }

        public ExternalProcessDeclarationBodyNode ExternalProcessDeclarationBodyNode { get; set; }
        public QualifiedNameNode ExternalProcessQualifiedName { get; set; }
    }
}
