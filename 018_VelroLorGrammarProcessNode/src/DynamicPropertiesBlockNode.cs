/*
 * Builds an optional dynamic properties block; with no parse children, DynamicPropertiesNode stays
 * null.
 */
using Irony.Ast;
using VelroLor.Grammar.Common.Node;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class DynamicPropertiesBlockNode : AstNodeBase<SourceCodeContext>
    {
        public DynamicPropertiesNode DynamicPropertiesNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // A non-empty block must have at least two children, since the properties list is
            // taken from child 1.
            if (treeNode.ChildNodes.Count > 0)
            {
                this.DynamicPropertiesNode = (DynamicPropertiesNode)this.AddChild("Dynamic Proeprties", treeNode.ChildNodes[1]);
            }

            this.AsString = "Dynamic Properties Block";
        }
    }
}
