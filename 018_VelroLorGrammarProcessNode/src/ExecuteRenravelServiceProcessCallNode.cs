/*
 * Builds the AST node for an internal service process call. Child 1 is the qualified name, child 2
 * the variable assignments, child 4 the service-event flag kept as raw token text, and child 5 the
 * validation result handler; children 0 and 3 are not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteRenravelServiceProcessCallNode : AstNodeBase<SourceCodeContext>
    {
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public ValidationResultHandlerNode ValidationResultHandlerNode { get; set; }
        public string IsServiceEvent { get; set; }
        public QualifiedNameNode QualifiedNameNode { get; set; }
        /// <summary>
        /// Init leaves this null, and the Rest, Soap and Grpc subclasses set it after they call
        /// base Init.
        /// </summary>
        public string ServiceReferenceNamespace { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assiginments", treeNode.ChildNodes[2]);
            IsServiceEvent = treeNode.ChildNodes[4].FindTokenAndGetText();
            ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler ", treeNode.ChildNodes[5]);

            AsString = "Execute Internal Service Process";
        }
    }
}
