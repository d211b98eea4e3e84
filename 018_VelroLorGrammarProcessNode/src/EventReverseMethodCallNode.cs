/*
 * Builds the AST node for an event reverse method call from a parse-tree node whose children sit
 * at fixed positions. Child 1 gives the method name as token text, and children 2 and 3 become
 * qualified-name child nodes for the event registration and the user; child 0 is not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class EventReverseMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public string MethodName { get; set; }
        public QualifiedNameNode EventRegistrationQualifiedNameNode { get; set; }
        public QualifiedNameNode UserQualifiedNameNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            MethodName = treeNode.ChildNodes[1].FindTokenAndGetText();
            EventRegistrationQualifiedNameNode = (QualifiedNameNode)AddChild("Event Qualified Name", treeNode.ChildNodes[2]);
            UserQualifiedNameNode = (QualifiedNameNode)AddChild("User Qualified Name", treeNode.ChildNodes[3]);

            AsString = "Event Reverse Method Call";
        }
    }
}
