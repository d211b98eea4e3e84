/*
 * Abstract AST node for one assignment: it reads the variable name from its first parse child and
 * the value from its second, stripping quotes only from the value.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ServiceProcess.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public string VariableName { get; set; }
        public string VariableValue { get; set; }

        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);

            VariableName = treeNode.ChildNodes[0].FindTokenAndGetText();
            // Expects at least two children; the name at index 0 is kept exactly as written.
            VariableValue = treeNode.ChildNodes[1].FindTokenAndGetText().RemoveQuotes();

            AsString = "Variable Assignment";
        }
    }
}
