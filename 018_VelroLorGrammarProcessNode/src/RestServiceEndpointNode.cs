/*
 * Reads an optional service endpoint block. When the parse node has children, it attaches the
 * variable assignments, URI template, header inputs and query inputs from children 1 to 4, then
 * picks out named assignments for direct access. The Contains flags and IsServiceEndpoint
 * summarise what was found, so later code can test booleans instead of walking the children. An
 * empty parse node marks the endpoint as absent and leaves every child property null.
 */
using System.Linq;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class RestServiceEndpointNode : AstNodeBase<SourceCodeContext>
    {
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        /// <summary>
        /// Each of the five named assignments below is null when the block has no assignment with
        /// that exact name.
        /// </summary>
        public VariableAssignmentNode NamespaceVariableAssignmentNode { get; set; }
        public VariableAssignmentNode MethodVariableAssignmentNode { get; set; }
        public VariableAssignmentNode CategoryVariableAssignmentNode { get; set; }
        public VariableAssignmentNode TitleVariableAssignmentNode { get; set; }
        public VariableAssignmentNode DescriptionVariableAssignmentNode { get; set; }
        public UriTemplateNode UriTemplateNode { get; set; }
        /// <summary>
        /// True only when the endpoint block was present, meaning the parse node had children.
        /// </summary>
        public bool IsServiceEndpoint { get; set; }
        public HeaderInputsNode HeaderInputsNode { get; set; }
        public bool ContainsHeaderInputs { get; set; }
        public QueryInputsNode QueryInputsNode { get; set; }
        public bool ContainsQueryInputs { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            if (treeNode.ChildNodes.Count > 0)
            {
                VariableAssignmentsNode = AddChild("Variable Assignments", treeNode.ChildNodes[1]) as VariableAssignmentsNode;
                PopulateVariableAssignments(VariableAssignmentsNode);

                UriTemplateNode = AddChild("Uri Template", treeNode.ChildNodes[2]) as UriTemplateNode;

                HeaderInputsNode = AddChild("Header Inputs", treeNode.ChildNodes[3]) as HeaderInputsNode;
                // ContainsHeaderInputs stays at its default of false unless the header node found
                // declarations.
                if (HeaderInputsNode.VariableDeclarationsNode != null)
                {
                    ContainsHeaderInputs = true;
                }

                QueryInputsNode = AddChild("Query Inputs", treeNode.ChildNodes[4]) as QueryInputsNode;
                if (QueryInputsNode.VariableDeclarationsNode != null)
                {
                    ContainsQueryInputs = true;
                }

                IsServiceEndpoint = true;
            }
            else
            {
                IsServiceEndpoint = false;
            }

            AsString = "Service Endpoint";
        }

        private void PopulateVariableAssignments(VariableAssignmentsNode variableAssignmentsNode)
        {
            // Lookups use exact, case-sensitive name matches with FirstOrDefault, so a duplicate
            // name keeps the first assignment and a missing one yields null. For example,
            // assignments named only Method and Title set just those two properties.
            NamespaceVariableAssignmentNode = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableNameNode.Name == "Namespace");
            MethodVariableAssignmentNode = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableNameNode.Name == "Method");
            CategoryVariableAssignmentNode = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableNameNode.Name == "Category");
            TitleVariableAssignmentNode = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableNameNode.Name == "Title");
            DescriptionVariableAssignmentNode = variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(variableAssignmentNode => variableAssignmentNode.VariableNameNode.Name == "Description");
        }
    }
}
