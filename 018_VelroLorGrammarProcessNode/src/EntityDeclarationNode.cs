/*
 * Reads an entity declaration as two plain texts, the declaration type from child 0 and the data
 * type from child 1, adding no child AST nodes; the display text is fixed.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EntityDeclarationNode : AstNodeBase<SourceCodeContext>
    {
        public string EntityDeclarationType { get; set; }

        public string DataType { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.EntityDeclarationType = treeNode.ChildNodes[0].FindTokenAndGetText();
            this.DataType = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.AsString = "Entity Declaration";
        }
    }
}
