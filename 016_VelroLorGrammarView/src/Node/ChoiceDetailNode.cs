/*
 * Builds the AST node for a choice field from three children: the detail text, the variable
 * assignments and the order-by clause. Once the children are attached, the Source, Display and
 * Value assignments are picked out by name so later code can reach them directly. The Source value
 * is reduced to a string, which InitializerValueNode then records as a dependency.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using System.Linq;

namespace VelroLor.Grammar.View.Node
{
    public abstract class ChoiceDetailNode : AstNodeBase<SourceCodeContext>
    {
        public string ChoiceDetail { get; set; }

        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        public OrderByNode OrderByNode { get; set; }

        public VariableAssignmentNode ChoiceSource { get; set; }
        public VariableAssignmentNode ChoiceDisplay { get; set; }
        public VariableAssignmentNode ChoiceValue { get; set; }

        public string ChoiceSourceString { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ChoiceDetail = treeNode.ChildNodes[0].FindTokenAndGetText();

            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[1]);
            OrderByNode = (OrderByNode)AddChild("Order By", treeNode.ChildNodes[2]);

            PopulateChoiceVariables(VariableAssignmentsNode);

            AsString = "Choice Field";
        }

        private void PopulateChoiceVariables(VariableAssignmentsNode variableAssignmentsNode)
        {
            // Each lookup takes the first assignment with that exact, case-sensitive name. It
            // leaves the property null when there is no match, and later duplicates are ignored.
            ChoiceSource = VariableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "Source");

            ChoiceDisplay = VariableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "Display");

            ChoiceValue = VariableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableName == "Value");

            // Only a Source assignment produces ChoiceSourceString, whose initializer text is
            // passed through RemoveQuotes before being stored. When Source is absent, the string
            // stays null.
            if (ChoiceSource != null)
            {
                ChoiceSourceString = ChoiceSource.InitializerValueNode.StringValue.RemoveQuotes();
            }
        }
    }
}
