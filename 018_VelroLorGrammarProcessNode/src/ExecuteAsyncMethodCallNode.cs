/*
 * Builds the AST node for an asynchronous execute call: child 3 becomes the wrapped schedule-event
 * node, and an optional execution priority is read from child 5.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteAsyncMethodCallNode : AstNodeBase<SourceCodeContext>
    {
        public ScheduleEventMethodCallNode ScheduleEventMethodCallNode { get; set; }
        public string ExecutionPriority { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ScheduleEventMethodCallNode = (ScheduleEventMethodCallNode)AddChild("Schedule Event", treeNode.ChildNodes[3]);

            // Priority is read only when exactly six children are present, so with any other count
            // ExecutionPriority stays null. A qualified_name child yields its full dotted name,
            // and any other child yields the value of its first child's token.
            if (treeNode.ChildNodes.Count == 6)
            {
                if (treeNode.ChildNodes[5].Term.Name == "qualified_name")
                    ExecutionPriority = ((QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[5])).FullyQualifiedName;
                else
                    // Easiest way to get the string value of an identifier is simply ToString(), that will return the literal string
                    ExecutionPriority = treeNode.ChildNodes[5].ChildNodes[0].Token.Value.ToString();
            }
            
            AsString = "Execute Async";
        }
    }
}
