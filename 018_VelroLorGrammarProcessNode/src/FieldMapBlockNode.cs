/*
 * Builds the AST node for a field map block and takes its parameter list from child 1; child 0 is
 * not read by Init.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class FieldMapBlockNode : AstNodeBase<SourceCodeContext>
    {
        public FieldMapParametersNode FieldMapParametersNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            FieldMapParametersNode = (FieldMapParametersNode)AddChild("Field Map Parameters", treeNode.ChildNodes[1]);

            AsString = "Field Map Block";
        }
    }
}
