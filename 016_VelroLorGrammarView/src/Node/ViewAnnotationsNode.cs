using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ViewAnnotationsNode : AstNodeBase<SourceCodeContext>
    {
        public bool NoSecurity { get; set; }

        public override void Init(Irony.Ast.AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            foreach (var childNode in treeNode.ChildNodes)
            {
                // The match is exact and case-sensitive.
                if (childNode.FindTokenAndGetText() == "NoSecurity")
                {
                    NoSecurity = true;
                }
            }
            AsString = "View Annotations";
        }

    }
}
