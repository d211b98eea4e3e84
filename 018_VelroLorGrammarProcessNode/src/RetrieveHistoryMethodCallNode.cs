/*
 * Reads a history retrieval call from fixed positions: the method token from child 1, the event's
 * qualified name node from child 2, and the entity name as plain token text from child 3; the
 * display text is fixed.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RetrieveHistoryMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }
        public QualifiedNameNode EventQualifiedNameNode { get; set; }
        public string EntityName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            EventQualifiedNameNode = AddChild("Event Qualified Name", treeNode.ChildNodes[2]) as QualifiedNameNode;
            EntityName = treeNode.ChildNodes[3].FindTokenAndGetText();
            AsString = "Retrieve History Method";
        }
    }
}
