/*
 * Builds the AST node for a service process call by reading the qualified name, the variable
 * assignments and the validation result handler from children 1 to 3, in that order.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteServiceProcessCallNode : AstNodeBase<SourceCodeContext>
    {
        public QualifiedNameNode QualifiedNameNode { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public ValidationResultHandlerNode ValidationResultHandlerNode { get; set; }
        /// <summary>
        /// Not set here: subclasses assign their protocol-specific namespace after base Init, so on
        /// this type alone it stays null.
        /// </summary>
        public string ServiceReferenceNamespace { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            QualifiedNameNode = (QualifiedNameNode)AddChild("Qualified Name", treeNode.ChildNodes[1]);
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assiginments", treeNode.ChildNodes[2]);
            ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler ", treeNode.ChildNodes[3]);

            AsString = "Execute Service Process";
        }
    }
}
