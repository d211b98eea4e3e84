/*
 * Builds the AST node for an option field from three children: the detail text, the variable
 * assignments and the order-by clause. Once the children are attached, the Source, Display and
 * Value assignments are picked out by name so later code can reach them directly. The Source value
 * is reduced to a string, which InitializerValueNode then records as a dependency.
 */
using Irony.Ast;
using Irony.Parsing;
using System.Linq;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.View.Node
{
    public abstract class OptionDetailNode : AstNodeBase<SourceCodeContext>
    {
        public string OptionDetail { get; set; }

        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public OrderByNode OrderByNode { get; set; }

        public VariableAssignmentNode OptionSource { get; set; }
        public VariableAssignmentNode OptionDisplay { get; set; }
        public VariableAssignmentNode OptionValue { get; set; }

        public string OptionSourceString { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            OptionDetail = treeNode.ChildNodes[0].FindTokenAndGetText();

            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[1]);
            OrderByNode = (OrderByNode)AddChild("Order By", treeNode.ChildNodes[2]);

            PopulateOptionVariables(VariableAssignmentsNode);

            AsString = "Option Field";
        }

        private void PopulateOptionVariables(VariableAssignmentsNode variableAssignmentsNode)
        {
            // Each lookup takes the first assignment with that exact, case-sensitive name. It
            // leaves the property null when there is no match, and later duplicates are ignored.
            OptionSource = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "Source");

            OptionDisplay = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "Display");

            OptionValue = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "Value");

            // Only a Source assignment produces OptionSourceString, whose initializer text is
            // passed through RemoveQuotes before being stored. When Source is absent, the string
            // stays null.
            if (OptionSource != null)
            {
                OptionSourceString = OptionSource.InitializerValueNode.StringValue.RemoveQuotes();
            }
        }
    }
}
