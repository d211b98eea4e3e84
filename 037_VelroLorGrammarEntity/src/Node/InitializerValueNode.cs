using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Entity.Node
{
    /// <summary>
    /// A literal default value, kept as the token text.
    /// </summary>
    public abstract class InitializerValueNode : AstNodeBase<SourceCodeContext>
    {
        public string LiteralValue { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            LiteralValue = treeNode.ChildNodes[0].FindTokenAndGetText();
            AsString = LiteralValue;
        }
    }
}
