/*
 * Reads an input parameter retrieval call: child 2 becomes the event's qualified name and child 3
 * the simple parameter value that names the parameter. Children 0 and 1 are not read, and no
 * method name is stored.
 */
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RetrieveInputParameterMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode EventQualifiedNameNode { get; set; }
        public SimpleParameterValueNode ParameterNameSimpleParameterValueNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            EventQualifiedNameNode = AddChild("Event Qualified Name", treeNode.ChildNodes[2]) as QualifiedNameNode;
            ParameterNameSimpleParameterValueNode = AddChild("Parameter Name Simple Parameter Value", treeNode.ChildNodes[3]) as SimpleParameterValueNode;
            AsString = "Retrieve Input Parameter Method";
        }
    }
}
