using System.Linq;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.Process.Node
{
    /// <summary>
    /// This node represents the AST of a service_endpoint rule in the grammar.
    /// </summary>
    public abstract class GrpcServiceEndpointNode : AstNodeBase<SourceCodeContext>
    {
        /// <summary>
        /// Gets or sets the VariableAssignmentsNode. These are the actual assignments
        /// to variables that have names.
        /// </summary>
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }

        /// <summary>
        /// Gets or sets the Namespace VariableAssignmentNode. This is a convenience as the most
        /// common variable assignment is the Namespace and it is accessed easily in
        /// the Transpiler. If there is no Namespace - it will be null.
        /// </summary>
        public VariableAssignmentNode NamespaceVariableAssignmentNode { get; set; }

        /// <summary>
        /// This boolean indicates whether this service_endpoint rule is a service endpoint or not.
        /// The presumption in the grammar is that the service_endpoint contains at least one
        /// variable assignment in to be a service endpoint (i.e. a typed interface that gRPC
        /// services can be instantiated from).
        /// </summary>
        public bool IsServiceEndpoint { get; set; }

        /// <inheritdoc />
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            // An empty parse tree node means no service_endpoint rule was declared, so there is
            // nothing to read and the node is not an endpoint.
            if (treeNode.ChildNodes.Count > 0)
            {
                // The assignments are the second child; the first child is not read here.
                VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[1]);

                // This must run after the child is added, because it searches the assignments just
                // attached.
                PopulateVariableAssignments(VariableAssignmentsNode);

                // Any declared rule counts as an endpoint, whether or not a Namespace assignment
                // was found.
                IsServiceEndpoint = true;
            }
            else // There's no service_endpoint rule declared at all
            {
                IsServiceEndpoint = false;
            }

            AsString = "Service Endpoint";
        }

        /// <summary>
        /// This convenience method searches for a variable assignment statement with the name "Namespace".
        /// We have to store it separately and accommodate for it being null as, for a service endpoint
        /// rule, it is optional.
        /// </summary>
        /// <param name="variableAssignmentsNode">The list of variable assignments inside the service endpoint rule.</param>
        private void PopulateVariableAssignments(VariableAssignmentsNode variableAssignmentsNode)
        {
            // FirstOrDefault leaves this null when no assignment is named "Namespace", and picks
            // the first one when several are.
            NamespaceVariableAssignmentNode =
                variableAssignmentsNode.VariableAssignmentNodes.FirstOrDefault(
                    variableAssignmentNode => variableAssignmentNode.VariableNameNode.Name == "Namespace");
        }
    }
}
