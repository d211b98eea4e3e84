/*
 * Represents creating an instance of a named type with property assignments. The first child gives
 * the type name and the second gives the assignments.
 */
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;
using System.Collections.Generic;

namespace VelroLor.Grammar.View.Node
{
    public abstract class NewInstanceNode : AstNodeBase<SourceCodeContext>
    {
        public string NewInstanceName { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public List<string> Dependencies { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            Dependencies = new List<string>();

            NewInstanceName = treeNode.ChildNodes[0].FindTokenAndGetText();
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[1]);

            // The instance's own type name comes first, followed by the assignments' dependencies
            // in their order. Duplicates are kept, not removed.
            Dependencies.Add(NewInstanceName);
            Dependencies.AddRange(VariableAssignmentsNode.Dependencies);
            AsString = NewInstanceName;
        }
    }
}
