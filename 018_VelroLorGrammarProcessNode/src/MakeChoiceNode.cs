/*
 * Builds the AST node for a make-choice statement from an Irony parse node: child 1 becomes the
 * qualified name of the choice field, and an optional child 2 becomes the choice body.
 */
namespace VelroLor.Grammar.Process.Node
{
    using Irony.Ast;
    using Irony.Parsing;
    using VelroLor.Grammar.Common.Node;

    public abstract class MakeChoiceNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public MakeChoiceBodyNode MakeChoiceBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Child 0 is not read here. When there is no third child, MakeChoiceBodyNode stays
            // null, so callers must allow for a choice without a body.
            QualifiedNameNode = (QualifiedNameNode)AddChild("Choice Field", treeNode.ChildNodes[1]);

            if (treeNode.ChildNodes.Count == 3)
            {
                MakeChoiceBodyNode = (MakeChoiceBodyNode)AddChild("Choice Body", treeNode.ChildNodes[2]);
            }

            this.AsString = "Make Choice";
        }
    }
}
