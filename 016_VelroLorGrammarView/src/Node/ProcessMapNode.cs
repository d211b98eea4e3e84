/*
 * Builds one process map entry from a map type, an instance name and a qualified process name,
 * followed by optional parts recognized by term name. The instance name also sets two flags
 * marking the entry as a view event hook.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ProcessMapNode : AstNodeBase<SourceCodeContext>
    {
        public string ProcessMapType { get; set; }
        public string ProcessInstanceName { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public ViewIdentifierNode ViewIdentifierNode { get; set; }
        public bool IsViewProcessEntryPoint { get; set; }
        public bool IsViewLoadProcess { get; set; }
        public ProcessMapVariableAssignmentsNode ProcessMapVariableAssignmentsNode { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ProcessMapType = treeNode.ChildNodes[0].FindTokenAndGetText();
            ProcessInstanceName = treeNode.ChildNodes[1].FindTokenAndGetText();
            // The process name comes from the fourth child; the third child is skipped and never
            // read.
            QualifiedNameNode = (QualifiedNameNode)AddChild("Process Name", treeNode.ChildNodes[3]);

            // Optional parts start at the fifth child and may appear in any order. Terms other
            // than view_identifier and process_map_variable_assignments are ignored, and a
            // repeated part overwrites the earlier node.
            for (var i = 4; i < treeNode.ChildNodes.Count; i++)
            {
                switch (treeNode.ChildNodes[i].Term.Name)
                {
                    case "view_identifier":
                        ViewIdentifierNode = (ViewIdentifierNode)AddChild("Id", treeNode.ChildNodes[i]);
                        break;

                    case "process_map_variable_assignments":
                        ProcessMapVariableAssignmentsNode = (ProcessMapVariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[i]);
                        break;
                }
            }

            // OnLoadOrders sets both flags, OnSave sets only the entry-point flag, and LoadOrders
            // sets neither. Every load process is therefore also an entry point.
            IsViewProcessEntryPoint = ProcessInstanceName.StartsWith("On");
            IsViewLoadProcess = ProcessInstanceName.StartsWith("OnLoad");

            AsString = ProcessInstanceName;
        }
    }
}
