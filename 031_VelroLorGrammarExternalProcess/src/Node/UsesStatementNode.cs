/*
 * Builds the AST node for one Uses statement. It keeps the identifier after the Uses keyword as
 * text and the qualified name as a child node.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class UsesStatementNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // Index 0 is the Uses keyword; index 1 is the identifier and index 2 the qualified
            // name.
            UsesStatementType = treeNode.ChildNodes[1].FindTokenAndGetText();
            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);

            AsString = "Uses Statement";
        }

        public string UsesStatementType { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
    }
}
