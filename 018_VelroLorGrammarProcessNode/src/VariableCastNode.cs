/*
 * Reads a cast node and tells a plain cast from a list cast by the number of parse children.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class VariableCastNode : AstNodeBase<SourceCodeContext>
    {
        public bool IsList { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // Two children mean a plain cast with the type at child 1; three mean a list cast with
            // the type at child 2. Any other count leaves IsList false and the type node null.
            if (treeNode.ChildNodes.Count == 2)
            {
                QualifiedNameNode = (QualifiedNameNode) AddChild("Cast Data Type", treeNode.ChildNodes[1]);
            }
            else if (treeNode.ChildNodes.Count == 3)
            {
                IsList = true;
                QualifiedNameNode = (QualifiedNameNode) AddChild("Cast Data Type", treeNode.ChildNodes[2]);
            }

            AsString = "Cast";
        }
    }
}
