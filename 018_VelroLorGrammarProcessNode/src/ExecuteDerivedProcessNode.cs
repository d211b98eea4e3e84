/*
 * Builds the AST node for running a derived process. Child 1 supplies the process name, child 2
 * the entity variable assignment, child 4 the further variable assignments and child 5 the
 * validation result handler; child 3 is not read.
 */
using Irony.Ast;
using Irony.Parsing;
using VelroLor.Grammar.Common;
using VelroLor.Grammar.Common.Node;
using VelroLor.Grammar.Common.Extensions;

namespace VelroLor.Grammar.Process.Node
{
    public abstract class ExecuteDerivedProcessNode : AstNodeBase<SourceCodeContext>
    {
        public string ProcessName { get; set; }
        public VariableAssignmentNode EntityVariableAssignmentNode { get; set; }
        public VariableAssignmentsNode VariableAssignmentsNode { get; set; }
        public ValidationResultHandlerNode ValidationResultHandlerNode { get; set; }

        public string ProcessVariableName { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            ProcessName = treeNode.ChildNodes[1].FindTokenAndGetText();
            EntityVariableAssignmentNode = (VariableAssignmentNode)AddChild("Variable Assignment",  treeNode.ChildNodes[2]);
            VariableAssignmentsNode = (VariableAssignmentsNode)AddChild("Variable Assignments", treeNode.ChildNodes[4]);
            ValidationResultHandlerNode = (ValidationResultHandlerNode)AddChild("Validation Result Handler", treeNode.ChildNodes[5]);

            AsString = ProcessName;
        }

        /// <summary>
        /// Unlike the attached-process variant, only ProcessName is passed through
        /// GetProcessSpecificName and ToCamelCase, with no entity name prefixed. It needs Init to
        /// have run first.
        /// </summary>
        protected string BuildProcessVariableName()
        {
            return ProcessName.GetProcessSpecificName().ToCamelCase();
        }       
    }
}
