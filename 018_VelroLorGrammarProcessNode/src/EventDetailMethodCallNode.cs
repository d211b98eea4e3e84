/*
 * Builds an event detail call from the method's text at child 1 and a qualified name at child 2.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EventDetailMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }

        public QualifiedNameNode QualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            this.MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            this.QualifiedNameNode = (QualifiedNameNode)this.AddChild("Quailified Name", treeNode.ChildNodes[2]);
            // The display text is a fixed label; the method is kept only in MethodName.
            this.AsString = "Event Method Call";
        }
    }
}
