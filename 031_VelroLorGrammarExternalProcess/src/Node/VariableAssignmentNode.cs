/*
 * Builds the AST node for one name = "value" assignment. It stores the name and the value text,
 * with quotes removed, as strings.
 */
using VelroLor.Grammar.Common.Extensions;
using VelroLor.Grammar.Common.Node;
using Irony.Ast;
using Irony.Parsing;

namespace VelroLor.Grammar.ExternalProcess.Node
{
    public abstract class VariableAssignmentNode : AstNodeBase<SourceCodeContext>
    {
        public override void Init(AstContext context, ParseTreeNode treeNode)
        {
            base.Init(context, treeNode);
            // The body node finds assignments by this exact text, for example ProcessName.
            VariableName = treeNode.ChildNodes[0].FindTokenAndGetText();
            VariableValue = treeNode.ChildNodes[1].FindTokenAndGetText().RemoveQuotes();

            AsString = "Variable Assignment";
        }

        public string VariableName { get; set; }
        public string VariableValue { get; set; }
    }
}
