/*
 * Builds one assignment child per parse child, labelled by grammar term name, and records whether
 * any of them converts to an ID string.
 */
using System.Collections.Generic;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class VariableAssignmentsNode : AstNodeBase<SourceCodeContext>
    {
        public List<VariableAssignmentNode> VariableAssignmentNodes { get; set; }
        public bool ContainsConvertToIdString { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            VariableAssignmentNodes = new List<VariableAssignmentNode>();

            foreach (var childNode in treeNode.ChildNodes)
            {
                var variableAssignmentNode = (VariableAssignmentNode) AddChild(childNode.Term.Name, childNode);
                // The flag is only ever set to true and never reset, so one flagged assignment
                // among many is enough. With no children it keeps its default of false.
                if (variableAssignmentNode.IsConvertToIdString)
                    ContainsConvertToIdString = true;
                VariableAssignmentNodes.Add(variableAssignmentNode);
            }

            AsString = "Variable Assignments";
        }
    }
}
