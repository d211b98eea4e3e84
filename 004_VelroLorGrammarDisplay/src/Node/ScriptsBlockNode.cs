/*
 * Wraps a Scripts block. It takes the body at child index 1, after the Scripts keyword, so the
 * individual script blocks can be reached through ScriptsBodyNode.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Display.Node
{
    public abstract class ScriptsBlockNode : AstNodeBase<SourceCodeContext>
    {
        public ScriptsBodyNode ScriptsBodyNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            ScriptsBodyNode = (ScriptsBodyNode)AddChild("Scripts Body", treeNode.ChildNodes[1]);
            AsString = "Scripts Block";
        }
    }
}
