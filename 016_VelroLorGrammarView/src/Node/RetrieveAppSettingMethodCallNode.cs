/*
 * Builds a node for a call that reads an application setting. The second child supplies the method
 * text. The third child supplies the argument, which is kept either as raw literal text or as a
 * qualified-name child node.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class RetrieveAppSettingMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string Literal { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public string RetrieveAppSettingMethod { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            RetrieveAppSettingMethod = treeNode.ChildNodes[1].FindTokenAndGetText();

            // Only a "qualified_name" argument becomes a child node. Both "literal" and any other
            // term store the token text instead, so one of Literal and QualifiedNameNode stays
            // null.
            switch (treeNode.ChildNodes[2].Term.Name)
            {
                case "literal":
                    Literal = treeNode.ChildNodes[2].FindTokenAndGetText();
                    break;
                case "qualified_name":
                    QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[2]);
                    break;
                default:
                    Literal = treeNode.ChildNodes[2].FindTokenAndGetText();
                    break;
            }

            AsString = "Retrieve App Setting Method Call";
        }
    }
}
