/*
 * Gathers the variable assignments of a process map and exposes four of them as named properties.
 * Every child becomes an assignment node in source order. The FileNames, FileDirectory,
 * FileFilters and CurrentUser entries are picked out only after the whole list is built, so the
 * lookup sees every assignment.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;
using System.Linq;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ProcessMapVariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public List<ProcessMapVariableAssignmentNode> ProcessMapVariableAssignmentNodes { get; set; }

        public ProcessMapVariableAssignmentNode FileNamesVariableAssignmentAst { get; set; }

        public ProcessMapVariableAssignmentNode FileDirectoryVariableAssignmentAst { get; set; }

        public ProcessMapVariableAssignmentNode FileFiltersVariableAssignmentAst { get; set; }

        public ProcessMapVariableAssignmentNode CurrentUserVariableAssignmentAst { get; set; }


        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ProcessMapVariableAssignmentNodes = new List<ProcessMapVariableAssignmentNode>();

            // Each child must be a process map variable assignment or the cast throws. A parse
            // node with no children leaves an empty list and all four named properties null.
            foreach (var childNode in treeNode.ChildNodes)
            {
                ProcessMapVariableAssignmentNodes.Add((ProcessMapVariableAssignmentNode)AddChild("Variable Assignment", childNode));
            }
            PopulateOptionVariables(ProcessMapVariableAssignmentNodes);
            AsString = "Process Map Variable Assignments";
        }

        private void PopulateOptionVariables(List<ProcessMapVariableAssignmentNode> processMapVariableAssignmentNodes)
        {
            // FirstOrDefault takes the first match by exact, case-sensitive name. A second
            // FileNames entry stays in the list but is never exposed here, and a missing name
            // leaves its property null.
            FileNamesVariableAssignmentAst = processMapVariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "FileNames");

            FileDirectoryVariableAssignmentAst = processMapVariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "FileDirectory");

            FileFiltersVariableAssignmentAst = processMapVariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "FileFilters");

            CurrentUserVariableAssignmentAst = processMapVariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "CurrentUser");
        }
    }
}
